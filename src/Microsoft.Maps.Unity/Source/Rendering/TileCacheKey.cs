using Microsoft.Geospatial.VectorMath;

/// <summary>
/// The mesh and texture data of a downloaded model tile and its position, waiting to become a <see cref="TileRenderData"/>.
/// </summary>
internal readonly struct TileCacheKey
{
    public TileGeometry Layer { get; }

    public TileTextureData Tile { get; }

    public Vector3D Position { get; }

    public TileCacheKey(TileGeometry layer, TileTextureData tile, Vector3D position)
    {
        Layer = layer;
        Tile = tile;
        Position = position;
    }
}
