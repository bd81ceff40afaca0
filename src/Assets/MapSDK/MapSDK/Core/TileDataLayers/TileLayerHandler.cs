using System.Threading;
using System.Threading.Tasks;
using Microsoft.Geospatial;

/// <summary>
/// Loads and holds the tiles of one tile layer for the <see cref="TileLayerLoader"/>.
/// </summary>
internal abstract class TileLayerHandler
{
    private readonly string name;
    private long lastUpdatedHashTime;

    protected TileLayerHandler(string name)
    {
        this.name = name;
    }

    /// <summary>Starts loading in the background.</summary>
    public abstract void Start();

    /// <summary>Releases the tiles that left the cache. Main thread only.</summary>
    public abstract void FlushQueue();

    /// <summary>Requests the tiles that are kept whether visible or not.</summary>
    public abstract Task RefreshAsync();

    /// <summary>Turns downloaded data into tiles. Main thread only. True when more is waiting.</summary>
    public abstract bool ProcessQueue();

    /// <summary>Whether tiles are still being loaded.</summary>
    public abstract bool HasPending();

    /// <summary>Stops loading and releases every tile.</summary>
    public abstract void Shutdown();

    /// <summary>Releases every tile.</summary>
    public abstract void Reset();

    public abstract bool ContainsTile(TileId tileId);

    /// <summary>Number of tiles in the cache.</summary>
    public virtual long CachedTileCount()
    {
        return 0;
    }

    /// <summary>Whether the layer has data for the tile.</summary>
    public virtual Task<bool> HasTile(TileId tileId, CancellationToken cancellationToken = default)
    {
        return HasElevationAsync(tileId, cancellationToken);
    }

    public virtual Task<bool> HasElevationAsync(TileId tileId, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(true);
    }

    /// <summary>Whether the tile is known to have no data.</summary>
    public virtual bool IsTileMissing(TileId tileId)
    {
        return false;
    }

    /// <summary>Whether one of the tile's four children has data.</summary>
    public async Task<bool> HasAnyDirectVisibleChildren(TileId tileId, CancellationToken cancellationToken)
    {
        if (tileId.TryGetChildren(out TileId[] children))
        {
            foreach (TileId child in children)
            {
                if (await HasTile(child, cancellationToken).ConfigureAwait(false))
                {
                    return true;
                }
            }
        }

        return false;
    }

    public long GetLastUpdatedHashTime()
    {
        return Interlocked.Read(ref lastUpdatedHashTime);
    }

    public void SetLastUpdatedHashTime(long value)
    {
        Interlocked.Exchange(ref lastUpdatedHashTime, value);
    }

    protected virtual void ClearPlatformResources(bool disposing)
    {
    }

    public override string ToString()
    {
        return name;
    }
}
