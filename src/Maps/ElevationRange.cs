/// <summary>
/// Elevation range of a tile in meters and the resolution of its texture, as kept in a coverage map.
/// </summary>
internal readonly struct ElevationRange
{
    private readonly float elevationMinimum;
    private readonly float elevationMaximum;
    private readonly byte textureResolution;

    public ElevationRange(float elevationMinimum, float elevationMaximum, byte textureResolution)
    {
        this.elevationMinimum = elevationMinimum;
        this.elevationMaximum = elevationMaximum;
        this.textureResolution = textureResolution;
    }

    public float ElevationMinimum()
    {
        return elevationMinimum;
    }

    public float ElevationMaximum()
    {
        return elevationMaximum;
    }

    public byte TextureResolution()
    {
        return textureResolution;
    }
}
