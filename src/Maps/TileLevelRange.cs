using Microsoft.Geospatial;

/// <summary>
/// A map data layer: the range of levels of detail it covers and the level its tiles are stored at (cf. LevelInfo).
/// </summary>
internal readonly struct TileLevelRange
{
    private readonly TileLevelOfDetail peakLevel;
    private readonly TileLevelOfDetail minimumLevel;
    private readonly TileLevelOfDetail maximumLevel;

    public TileLevelRange(TileLevelOfDetail peakLevel, TileLevelOfDetail minimumLevel, TileLevelOfDetail maximumLevel)
    {
        this.peakLevel = peakLevel;
        this.minimumLevel = minimumLevel;
        this.maximumLevel = maximumLevel;
    }

    public TileLevelOfDetail GetPeakLevel()
    {
        return peakLevel;
    }

    public TileLevelOfDetail GetMinimumLevel()
    {
        return minimumLevel;
    }

    public TileLevelOfDetail GetMaximumLevel()
    {
        return maximumLevel;
    }
}
