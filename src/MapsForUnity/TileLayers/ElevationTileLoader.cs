using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Geospatial;
using Microsoft.Maps.Unity;

/// <summary>
/// Loads the built-in elevation tiles through the imagery client.
/// </summary>
internal class ElevationTileLoader : ElevationTileLayerCache
{
    private readonly Task<TileImageryClient> imageryClient;

    public ElevationTileLoader(Task<TileImageryClient> imageryClient, SemaphoreSlim semaphore, TileLayerLoader loader, DeveloperKeyValidator keyValidator, IReadOnlyList<TileId> tileIds)
        : base(null, semaphore, loader, keyValidator, tileIds)
    {
        this.imageryClient = imageryClient;
    }

    protected override async Task<bool> CheckHasTile(TileId tileId, CancellationToken cancellationToken = default)
    {
        TileImageryClient client = await imageryClient.ConfigureAwait(false);
        return client != null && await client.HasTileAsync(tileId, cancellationToken).ConfigureAwait(false);
    }

    protected override async Task<LoadedElevationTile?> DownloadAsync(TileId tileId, CancellationToken cancellationToken = default)
    {
        TileImageryClient client = await imageryClient.ConfigureAwait(false);
        if (client == null)
        {
            return null;
        }

        TileGrid grid = await client.GetTileAsync(tileId, cancellationToken).ConfigureAwait(false);
        var tile = new ElevationTile(tileId, new FloatElevationTileData(grid.Width(), grid.Height(), grid.GetSamples()));
        NativeBuffer heights = tile.DataSource().GetElevationRange(out float minHeight, out float heightRange);
        return new LoadedElevationTile(tile, heights, GetGroundResolution(tile.LevelOfDetail), minHeight, heightRange);
    }
}
