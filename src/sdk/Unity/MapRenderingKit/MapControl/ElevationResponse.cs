/// <summary>
/// Minimum and maximum elevation of a tile, in meters, as the coverage map gives them.
/// </summary>
internal readonly struct ElevationResponse
{
    public ElevationResponse(ElevationRange range)
    {
        MinElevation = range.ElevationMinimum();
        MaxElevation = range.ElevationMaximum();
    }

    public float MinElevation { get; }

    public float MaxElevation { get; }
}
