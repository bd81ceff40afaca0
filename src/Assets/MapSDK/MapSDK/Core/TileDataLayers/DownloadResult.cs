using Microsoft.Geospatial;

/// <summary>
/// Downloaded data of a tile, waiting to be turned into a tile on the main thread.
/// </summary>
internal readonly struct DownloadResult<T>
{
    private readonly TileId tileId;
    private readonly T tileData;

    public DownloadResult(TileId tileId, T tileData)
    {
        this.tileId = tileId;
        this.tileData = tileData;
    }

    public TileId GetTileId() => tileId;

    public T GetTileData() => tileData;
}
