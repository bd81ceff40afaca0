using Microsoft.Geospatial;

/// <summary>
/// A cell of one level of the lat/lon grid (<see cref="GridIds"/>): its column X and row Y, rows counted from the north.
/// </summary>
internal readonly struct GridCell2
{
    private readonly TileLevelGrid level;
    private readonly int x;
    private readonly int y;

    public GridCell2(TileLevelGrid level, int x, int y)
    {
        this.level = level;
        this.x = x;
        this.y = y;
    }

    /// <summary>
    /// The cell holding the location.
    /// </summary>
    public GridCell2(TileLevelGrid level, LatLon location)
    {
        this.level = level;
        GridIds.GetGridCoordinates(location.LatitudeInDegrees, location.LongitudeInDegrees, level.GetLevelOfDetail(), out y, out x);
    }

    public TileLevelGrid GetLevel()
    {
        return level;
    }

    public int GetX()
    {
        return x;
    }

    public int GetY()
    {
        return y;
    }
}
