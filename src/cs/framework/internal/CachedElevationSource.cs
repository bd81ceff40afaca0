/*
 * Base for elevation tile caches that also remembers, for each tile id, whether elevation exists
 * at all. HasElevationAsync answers from that memory when it can. Otherwise it calls the
 * subclass's LoadElevationRange and stores the result, including a null that means no elevation,
 * for later queries. TryGetAncestor walks from a tile up through its parents looking for cached
 * render data. ApplyTile releases a tile's resources.
 */
using Microsoft.Geospatial;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

internal abstract class CachedElevationSource : TileCache<TileCacheKey, TileRenderData>
{
    /// <summary>
    /// maxNumTilesCached only sets the initial capacity of the side cache. Once that cache grows
    /// past clearThreshold entries, it is emptied completely rather than trimmed.
    /// </summary>
    private const int maxNumTilesCached = 2000;
    private const int clearThreshold = 1800;

    // Cache for which tiles have elevation data.
    private readonly ConcurrentDictionary<TileId, ElevationRange2?> sideViewBounds = new ConcurrentDictionary<TileId, ElevationRange2?>(concurrencyLevel: 4, maxNumTilesCached);

    public CachedElevationSource(string tag, SemaphoreSlim semaphore, TileLayerLoader tileLayerLoader, DeveloperKeyValidator keyValidator)
        : base(tag, semaphore, tileLayerLoader, keyValidator, null)
    {
    }

    protected abstract Task<ElevationRange2?> LoadElevationRange(TileId tileId, CancellationToken cancellationToken = default);

    public override async Task<bool> HasElevationAsync(TileId tileId, CancellationToken cancellationToken = default)
    {
        if (sideViewBounds.TryGetValue(tileId, out var bounds))
        {
            return bounds.HasValue;  // avoids the expensive async call if possible
        }

        var range = await LoadElevationRange(tileId, cancellationToken)
            .ConfigureAwait(false);

        // cache response for next query
        CacheElevation(tileId, range);

        return range.HasValue;
    }

    public override bool TryGetAncestor(TileId tileId, out TileRenderData parentTile, out TileId parentTileId)
    {
        var currentTileId = tileId;

        // The loop checks the tile itself first, then each parent. A tile marked missing at any
        // level ends the search and reports that level's id.
        do
        {
            if (IsTileMissing(currentTileId))
            {
                parentTileId = currentTileId;
                parentTile = null;
                return false;
            }

            // parent tile has data
            if (TryGetTile(currentTileId, out parentTile) && parentTile != null)
            {
                parentTileId = currentTileId;
                return true;
            }
        }
        while (currentTileId.TryGetParent(out currentTileId));

        // No level had data, so the original id is returned.
        parentTileId = tileId;
        return false;
    }

    protected override void ApplyTile(TileRenderData tile)
    {
        tile.ReleaseResources();
    }

    protected void CacheElevation(TileId tileId, ElevationRange2? value)
    {
        if (sideViewBounds.Count > clearThreshold)
        {
            sideViewBounds.Clear();
        }
        // TryAdd keeps the first value stored for a key, so when two callers race on the same id,
        // the value that arrives first wins.
        sideViewBounds.TryAdd(tileId, value);
    }
}
