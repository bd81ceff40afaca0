using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Geospatial;
using UnityEngine;

/// <summary>
/// Downloads tile data in the background and caches the layers created from it.
/// </summary>
/// <typeparam name="T0">The tile data to download.</typeparam>
/// <typeparam name="T1">The layer to create.</typeparam>
internal abstract class TileCache<T0, T1> : TileLayerHandler, IDisposable where T0 : struct where T1 : class
{
    private readonly ChunkMap<TileId, T1> tileUpdateCache;
    private bool notVisibleUpdated;
    private readonly SemaphoreSlim semaphoreSlimDownloaderNotifier;
    private readonly TileLayerLoader tileLayerLoader;
    private readonly DeveloperKeyValidator developerKeyValidator;
    private bool hasDisposed;
    private Task layerDownloadTask;
    private readonly ConcurrentDictionary<TileId, byte> hashTable = new ConcurrentDictionary<TileId, byte>();
    private readonly BlockingCollection<TileId> awaitingDownload = new BlockingCollection<TileId>();
    private readonly BlockingCollection<TileId> awaitingDownloadTraffic = new BlockingCollection<TileId>();
    private readonly ConcurrentQueue<DownloadResult<T0>> downloadedTiles = new ConcurrentQueue<DownloadResult<T0>>();
    private readonly SemaphoreSlim notVisibleModifiedLock = new SemaphoreSlim(1);
    private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
    private readonly ConcurrentBag<T1> layersPendingUpdate = new ConcurrentBag<T1>();
    private readonly HashSet<TileId> notVisibleCache = new HashSet<TileId>();
    private bool enabled = true;

    public TileCache(string name, SemaphoreSlim downloaderNotifier, TileLayerLoader tileLayerLoader, DeveloperKeyValidator developerKeyValidator, IReadOnlyList<TileId> notVisibleTiles) : base(name)
    {
        ChunkMap<TileId, T1> cache = new ChunkMap<TileId, T1>();
        cache.SetName(name);
        tileUpdateCache = cache;
        tileUpdateCache.AddItemRemovedHandler(new TileEventHub<TileId, T1>.TileEventHandler(NotifyLayerFactoryUpdated));
        semaphoreSlimDownloaderNotifier = downloaderNotifier;
        this.tileLayerLoader = tileLayerLoader;
        this.developerKeyValidator = developerKeyValidator;
        if (notVisibleTiles != null)
        {
            notVisibleCache.UnionWith(notVisibleTiles);
        }
    }

    /// <summary>
    /// Downloads and parses the tile's data.
    /// </summary>
    /// <param name="tileId"> The <seealso cref="TileId"/> to download.</param>
    /// <param name="cancellationToken"> The <seealso cref="CancellationToken"/> to cancel this task at any time</param>
    /// <returns>The data of type <typeparamref name="T0"/>. This can be null.</returns>
    protected abstract Task<T0?> DownloadAsync(TileId tileId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates the <typeparamref name="T1"/> from the <typeparamref name="T0"/>.
    /// </summary>
    /// <param name="tileId"> The <seealso cref="TileId"/> that is creating the layer.</param>
    /// <param name="tileData"> The data used to create the layer.</param>
    protected abstract void ConvertTile(TileId tileId, T0 tileData, out T1 tileLayer, out long tileSizeInBytes);

    /// <summary>
    /// Destroys the <typeparamref name="T1"/>.
    /// </summary>
    protected abstract void ApplyTile(T1 item);

    public bool IsEnabled()
    {
        return enabled;
    }

    protected void SetEnabled(bool isOn)
    {
        enabled = isOn;
    }

    /// <inheritdoc />
    public override void Start()
    {
        if (layerDownloadTask == null)
        {
            layerDownloadTask = Task.Run(LayerDownloadWorker, cancellationTokenSource.Token);
        }
    }

    /// <inheritdoc />
    public override void FlushQueue()
    {
        while (layersPendingUpdate.IsEmpty == false)
        {
            if (layersPendingUpdate.TryTake(out T1 item))
            {
                ApplyTile(item);
            }
        }
    }

    public bool TryGetTile(TileId tileId, out T1 tile)
    {
        return tileUpdateCache.TryGetValue(tileId, out tile);
    }

    public virtual bool TryGetAncestor(TileId tileId, out T1 tile, out TileId ancestorTileId)
    {
        TileId currentTileId = tileId;
        do
        {
            if (tileUpdateCache.TryGetValue(currentTileId, out tile) && tile != null)
            {
                ancestorTileId = currentTileId;
                return true;
            }
        }
        while (currentTileId.TryGetParent(out currentTileId));

        ancestorTileId = tileId;
        return false;
    }

    /// <inheritdoc />
    public override async Task RefreshAsync()
    {
        await notVisibleModifiedLock.WaitAsync(cancellationTokenSource.Token).ConfigureAwait(false);

        try
        {
            if (notVisibleUpdated)
            {
                return;
            }

            notVisibleUpdated = true;

            List<TileId> visibleList;
            try
            {
                // Copy off the current snapshot so it can be modified while iterating.
                visibleList = new List<TileId>(notVisibleCache);
                for (int i = visibleList.Count - 1; i >= 0; i--)
                {
                    if (cancellationTokenSource.IsCancellationRequested)
                    {
                        // Cancellation requested.
                        return;
                    }

                    TileId tileId = visibleList[i];
                    bool hasChildren = await HasAnyDirectVisibleChildren(tileId, cancellationTokenSource.Token).ConfigureAwait(false);
                    if (hasChildren == false)
                    {
                        TileIdListExtensions.RemoveAtFast(visibleList, i);
                        notVisibleCache.Remove(tileId);
                    }
                }

                // Sort the list
                visibleList.Sort(TileComparer.Descending);
            }
            catch (Exception)
            {
                visibleList = null;
            }

            if (visibleList != null)
            {
                try
                {
                    OrderAndEnqueueTiles(visibleList, true);
                }
                catch (Exception)
                {
                }
            }
        }
        finally
        {
            notVisibleModifiedLock.Release();
        }
    }

    /// <summary>
    /// Call this to initiate tile waiting based on the visible list.
    /// </summary>
    /// <param name="visibleTiles"></param>
    public void RequestTiles(IReadOnlyList<TileId> visibleTiles)
    {
        OrderAndEnqueueTiles(visibleTiles, false);
    }

    private void OrderAndEnqueueTiles(IReadOnlyList<TileId> visibleTiles, bool sortNow)
    {
        foreach (TileId visibleTile in visibleTiles)
        {
            if (cancellationTokenSource.IsCancellationRequested)
            {
                // Cancellation requested. return immediately
                return;
            }

            if (!tileUpdateCache.ContainsKey(visibleTile) && hashTable.TryAdd(visibleTile, 0))
            {
                // Not a in cache already and just successfully added to ConcurrentHash. Add it to the queue.
                if (sortNow)
                {
                    awaitingDownload.Add(visibleTile, cancellationTokenSource.Token);
                }
                else
                {
                    awaitingDownloadTraffic.Add(visibleTile, cancellationTokenSource.Token);
                }
            }
        }
    }

    /// <inheritdoc />
    public override bool ProcessQueue()
    {
        while (downloadedTiles.TryDequeue(out DownloadResult<T0> result))
        {
            try
            {
                if (!IsStillVisible(result.GetTileId()))
                {
                    continue;
                }

                ConvertTile(result.GetTileId(), result.GetTileData(), out T1 layer, out long tileSizeInBytes);
                try
                {
                    tileUpdateCache.AddNewEntryWithSize(result.GetTileId(), layer, tileSizeInBytes, false);

                    long lastUpdated = GetLastUpdatedHashTime();
                    SetLastUpdatedHashTime(lastUpdated + 1L);
                    break;
                }
                catch (ArgumentException)
                {
                    // This is OK. Sometimes an add can race.
                    break;
                }
            }
            finally
            {
                hashTable.TryRemove(result.GetTileId(), out _);
            }
        }

        return !downloadedTiles.IsEmpty;
    }

    /// <inheritdoc />
    public override bool HasPending()
    {
        return hashTable.IsEmpty == false;
    }

    /// <inheritdoc />
    public override void Shutdown()
    {
        // Tell things to close.
        cancellationTokenSource.Cancel();

        // Clear the cache
        Reset();

        FlushQueue();
    }

    /// <inheritdoc />
    public override void Reset()
    {
        tileUpdateCache.Clear();
        long lastUpdated = GetLastUpdatedHashTime();
        SetLastUpdatedHashTime(lastUpdated + 1L);
    }

    /// <inheritdoc />
    public override long CachedTileCount()
    {
        return tileUpdateCache.GetKeys().Length;
    }

    /// <inheritdoc />
    public override bool ContainsTile(TileId tileId)
    {
        return false;
    }

    internal T1[] GetSortedTiles(IComparer<T1> comparer)
    {
        T1[] layers = tileUpdateCache.GetValues();
        Array.Sort(layers, comparer);
        return layers;
    }

    private void NotifyLayerFactoryUpdated(TileId _, T1 tileLayer)
    {
        long lastUpdated = GetLastUpdatedHashTime();
        SetLastUpdatedHashTime(lastUpdated + 1L);

        // Tell the main thread about it.
        layersPendingUpdate.Add(tileLayer);
    }

    private bool IsStillVisible(TileId tileId)
    {
        return notVisibleCache.Contains(tileId) || tileLayerLoader.ContainsTile(tileId);
    }

    private void LayerDownloadWorker()
    {
        try
        {
            while (!cancellationTokenSource.Token.IsCancellationRequested)
            {
                // Wait until a download slot is free.
                semaphoreSlimDownloaderNotifier.Wait(cancellationTokenSource.Token);

                // This was waited on from some other source so stop processing now if requested.
                if (cancellationTokenSource.Token.IsCancellationRequested)
                {
                    return;
                }

                TileId tileId;
                try
                {
                    // Take it off the queue to read
                    BlockingCollection<TileId>.TryTakeFromAny(new BlockingCollection<TileId>[]
                    {
                        awaitingDownloadTraffic,
                        awaitingDownload
                    }, out tileId, -1, cancellationTokenSource.Token);

                    if (!IsStillVisible(tileId))
                    {
                        // Not needed anymore. Done
                        hashTable.TryRemove(tileId, out _);

                        // This layer can download now.
                        semaphoreSlimDownloaderNotifier.Release();
                        continue;
                    }
                }
                catch
                {
                    semaphoreSlimDownloaderNotifier.Release();

                    // Something happened in this thread, just toss and wrap it up.
                    throw;
                }

                // Just throw and forget it. We want to continue none-blocking to take the next one
                // sorted when available.
                Task.Run(() => TryUpdateCacheAsync(tileId), cancellationTokenSource.Token);
            }
        }
        catch (OperationCanceledException)
        {
            // Nothing. This is OK.
        }
        catch (ObjectDisposedException)
        {
            // The loader was disposed while this worker was stopping.
        }
        catch (System.Exception except)
        {
            if (except.ToString().StartsWith("System.Threading.ThreadAbortException", StringComparison.Ordinal) == false)
            {
                Debug.Log(except);
            }
        }
    }

    private async Task TryUpdateCacheAsync(TileId tileId)
    {
        bool tileEnqueued = false;
        bool parentQueued = false;
        try
        {
            T0? tileData = await DownloadAsync(tileId, cancellationTokenSource.Token).ConfigureAwait(false);
            if (!tileData.HasValue)
            {
                // No data for this tile. Try its parent instead.
                if (IsEnabled() &&
                    tileId.TryGetParent(out TileId parentTileId) &&
                    parentTileId.Value != 1L &&
                    !tileUpdateCache.ContainsKey(parentTileId) &&
                    hashTable.TryAdd(parentTileId, 0))
                {
                    awaitingDownloadTraffic.Add(parentTileId, cancellationTokenSource.Token);
                    parentQueued = true;
                }
            }
            else
            {
                // The layer is created on the main thread.
                downloadedTiles.Enqueue(new DownloadResult<T0>(tileId, tileData.Value));
                tileEnqueued = true;
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (RetrieverException exception)
        {
            Debug.LogError("Unable to download map data: " + exception.Message);
        }
        catch (UnauthorizedAccessException)
        {
            developerKeyValidator.ValidateKey();
        }
        catch (Exception exception)
        {
            Debug.LogError(exception);
        }
        finally
        {
            if (!tileEnqueued || parentQueued)
            {
                hashTable.TryRemove(tileId, out _);
            }

            // This layer can download now.
            semaphoreSlimDownloaderNotifier.Release();
        }
    }

    /// <summary>
    /// If disposing, disposed managed resources.
    /// </summary>
    /// <param name="disposing">To be used only in the destructor or the dispose function.</param>
    protected virtual void Dispose(bool disposing)
    {
        if (hasDisposed == false)
        {
            if (disposing)
            {
                // Dispose only managed resources
                tileUpdateCache?.Dispose();
                cancellationTokenSource?.Dispose();
                layerDownloadTask?.Dispose();
                notVisibleModifiedLock?.Dispose();
                awaitingDownloadTraffic?.Dispose();
                awaitingDownload?.Dispose();
            }

            hasDisposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
