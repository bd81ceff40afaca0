using Microsoft.Maps.Unity;

/// <summary>
/// A downloaded elevation tile with its heights in native memory, waiting to become a <see cref="TextureTileEntry"/>.
/// </summary>
internal readonly struct LoadedElevationTile
{
    private readonly ElevationTile tile;
    private readonly NativeBuffer data;
    private readonly float scale;
    private readonly float minHeight;
    private readonly float heightRange;

    public LoadedElevationTile(ElevationTile tile, NativeBuffer data, float scale, float minHeight, float heightRange)
    {
        this.tile = tile;
        this.data = data;
        this.scale = scale;
        this.minHeight = minHeight;
        this.heightRange = heightRange;
    }

    public ElevationTile Tile() => tile;

    public NativeBuffer Data() => data;

    public float Scale() => scale;

    public float MinHeight() => minHeight;

    public float HeightRange() => heightRange;
}
