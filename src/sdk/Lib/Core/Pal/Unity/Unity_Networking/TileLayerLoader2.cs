/*
 * Keeps a per-tile state map and a feature cache in step with the set of visible map tiles.
 * UpdateTiles turns the visible tile ids into grid keys at one level and compares them with the
 * previous call's keys. Keys that left the view are moved to Unloading or dropped, and newly
 * visible keys start loading. Loading runs on the thread pool: the first fetch lazily builds a
 * block cache, then each key's entity grid is read, its point features are built, and features
 * owned by other grids are merged in. A continuation on the caller's synchronization context marks
 * the key Loaded and raises Loaded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Geospatial;
using Microsoft.Maps.Unity;
using UnityEngine;

/// <summary>
/// Loads and caches map features for the visible tiles in a background task.
/// </summary>
internal sealed class TileLayerLoader2 : IDisposable
{
    private readonly bool isMobilePlatform;
    private readonly SessionInitializer sessionInitializer;
    /// <summary>
    /// Created lazily by the first fetch that finds it null; stays null if creation fails or no
    /// session client is available, so a later fetch tries again.
    /// </summary>
    private BlockCache blockCache;
    /// <summary>
    /// Keys computed by the previous UpdateTiles call; null until the first call.
    /// </summary>
    private HashSet<TileKey> quadKeys;
    /// <summary>
    /// When set, the next UpdateTiles treats every previous key as off-screen and every visible key
    /// as new, then clears the flag.
    /// </summary>
    private bool resetQuadKeys;
    private int languageLcid;
    private SystemLanguage language;
    private bool disposedValue;
    public ChunkMap<TileKey, List<MapFeature>> FeatureMap => featureMap;
    public Dictionary<TileKey, TileState> StateMap => stateMap;
    /// <summary>
    /// Only an LCID change clears the cached features and forces a full refresh; switching between
    /// two languages that map to the same LCID leaves the cache alone.
    /// </summary>
    public SystemLanguage Language
    {
        get => language;
        set
        {
            language = value;
            int lcid = SystemLangaugeConverter.ToLcid(value);
            if (lcid != languageLcid)
            {
                languageLcid = lcid;
                featureMap.Clear();
                resetQuadKeys = true;
            }
        }
    }
    /// <summary>
    /// Fired when a tile key is loaded.
    /// </summary>
    public event EventHandler<TileKey> Loaded;
    /// <summary>
    /// Fired when a tile key is unloaded.
    /// </summary>
    public event EventHandler<TileKey> Unloaded;
    /// <summary>
    /// Shared by every grid load in every fetch, including the loads of merge grids.
    /// </summary>
    private readonly ChunkMap<long, DataSection> sectionCache = new ChunkMap<long, DataSection>();
    private readonly Flag cacheFlag = Flag.Set;
    /// <summary>
    /// One entry per key with a fetch in flight; QueueQuadKeys checks it so the same key is not
    /// fetched twice at once, and the continuation removes the entry.
    /// </summary>
    private readonly Dictionary<TileKey, Task> tasks = new Dictionary<TileKey, Task>();
    /// <summary>
    /// Has a single slot, so only one fetch at a time can try to create the block cache.
    /// </summary>
    private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1);
    /// <summary>
    /// Keys held in Unloading state because a related visible tile has not loaded yet.
    /// </summary>
    private HashSet<TileKey> unloadingQuadKeys = new HashSet<TileKey>();
    /// <summary>
    /// Entries outlive their tile going off-screen; this class clears them only on an LCID change,
    /// so a returning tile is reported Loaded without a new fetch.
    /// </summary>
    private readonly ChunkMap<TileKey, List<MapFeature>> featureMap = new ChunkMap<TileKey, List<MapFeature>>();
    /// <summary>
    /// A key absent from this map counts as NotLoaded, which is why SetQuadKeyStatus removes rather
    /// than stores that state.
    /// </summary>
    private readonly Dictionary<TileKey, TileState> stateMap = new Dictionary<TileKey, TileState>();
    /// <summary>
    /// Constructs a tile layer loader with a particular session initializer.
    /// </summary>
    /// <param name="sessionInitializer">The initializer that provides the session client.</param>
    /// <param name="language">The system language to use for the features.</param>
    internal TileLayerLoader2(SessionInitializer sessionInitializer, SystemLanguage language)
    {
        this.sessionInitializer = sessionInitializer;
        isMobilePlatform = sessionInitializer.IsMobilePlatform();
        this.language = language;
        this.languageLcid = SystemLangaugeConverter.ToLcid(language);
    }
    /// <summary>
    /// After this call the next UpdateTiles re-runs every visible key: keys with cached features
    /// are reported Loaded again, and the rest are queued.
    /// </summary>
    public void RequestRefresh()
    {
        resetQuadKeys = true;
    }
    private void AddQuadKeyToStatus(TileKey quadKey)
    {
        SetQuadKeyStatus(quadKey, TileState.Loaded);
        Loaded?.Invoke(this, quadKey);
    }
    private void RemoveQuadKeyFromStatus(TileKey quadKey)
    {
        StateMap.Remove(quadKey);
        Unloaded?.Invoke(this, quadKey);
    }
    private void SetQuadKeyStatus(TileKey quadKey, TileState status)
    {
        if (status == TileState.NotLoaded)
        {
            StateMap.Remove(quadKey);
        }
        else
        {
            StateMap[quadKey] = status;
        }
    }
    /// <summary>
    /// Must run on a thread with a synchronization context, because queued fetches post their
    /// continuations to it. Works with set differences against the previous call: with previous
    /// {A,B} and visible {B,C}, A is off-screen, C is new, and B is left as it is.
    /// </summary>
    public void UpdateTiles(IEnumerable<TileId> visibleTileIds, MercatorBoundingBox viewExtent)
    {
        HashSet<TileKey> visibleQuadKeys = GetVisibleQuadKeys(visibleTileIds, viewExtent);
        HashSet<TileKey> newQuadKeys = new HashSet<TileKey>(visibleQuadKeys);
        HashSet<TileKey> offScreenQuadKeys;
        if (quadKeys != null)
        {
            offScreenQuadKeys = quadKeys;
            if (resetQuadKeys)
            {
                resetQuadKeys = false;
            }
            else
            {
                // The predicate removes each shared key from newQuadKeys while RemoveWhere removes
                // it from the old set, leaving old-minus-visible and visible-minus-old.
                offScreenQuadKeys.RemoveWhere(q => newQuadKeys.Remove(q));
            }
        }
        else
        {
            offScreenQuadKeys = new HashSet<TileKey>();
        }
        quadKeys = visibleQuadKeys;

        // Loaded tiles leaving the view are marked Unloading rather than dropped, tiles still
        // loading are dropped to NotLoaded, and tiles already Unloading are left alone.
        foreach (TileKey qk in offScreenQuadKeys)
        {
            if (StateMap.TryGetValue(qk, out TileState status) && status != TileState.Unloading)
            {
                if (status == TileState.Loaded)
                {
                    SetQuadKeyStatus(qk, TileState.Unloading);
                    unloadingQuadKeys.Add(qk);
                    continue;
                }
                SetQuadKeyStatus(qk, TileState.NotLoaded);
            }
        }

        HashSet<TileKey> retainedQuadKeys = new HashSet<TileKey>();
        // For each visible tile that is not yet Loaded, any unloading tile that is its ancestor or
        // descendant is moved to the retained set and stays Unloading. RemoveWhere takes each key
        // out as it moves it, so a key is moved at most once.
        foreach (TileKey visibleQuadKey in quadKeys)
        {
            if (!StateMap.TryGetValue(visibleQuadKey, out TileState state) || state != TileState.Loaded)
            {
                unloadingQuadKeys.RemoveWhere(q =>
                {
                    if (q.IsAncestorOf(visibleQuadKey) || visibleQuadKey.IsAncestorOf(q))
                    {
                        retainedQuadKeys.Add(q);
                        return true;
                    }
                    return false;
                });
            }
        }

        // Retained keys become the new unloading set; every unloading key that was not retained is
        // removed from the state map and raises Unloaded.
        HashSet<TileKey> oldQuadKeys = unloadingQuadKeys;
        unloadingQuadKeys = retainedQuadKeys;

        if (oldQuadKeys != null)
        {
            foreach (TileKey qk in oldQuadKeys)
            {
                RemoveQuadKeyFromStatus(qk);
            }
        }
        List<TileKey> quadKeysToLoad = null;
        // Every new key passes through Loading. If its features are already cached it becomes
        // Loaded at once; otherwise it is batched for QueueQuadKeys.
        foreach (TileKey quadKey in newQuadKeys)
        {
            SetQuadKeyStatus(quadKey, TileState.Loading);
            if (FeatureMap.ContainsKey(quadKey))
            {
                AddQuadKeyToStatus(quadKey);
                continue;
            }
            if (quadKeysToLoad == null)
                quadKeysToLoad = new List<TileKey>();
            quadKeysToLoad.Add(quadKey);
        }
        if (quadKeysToLoad != null)
            QueueQuadKeys(quadKeysToLoad);
    }
    /// <summary>
    /// Moves each edge outward by padding; a negative padding shrinks the box inward on every side.
    /// </summary>
    private static MercatorBoundingBox Pad(MercatorBoundingBox a, double padding)
    {
        MercatorCoordinate bottomLeft = a.BottomLeft;
        MercatorCoordinate coordinate = new MercatorCoordinate(bottomLeft.X - padding, bottomLeft.Y - padding);

        MercatorCoordinate topRight = a.TopRight;
        MercatorCoordinate coordinate1 = new MercatorCoordinate(topRight.X + padding,
            topRight.Y + padding);

        return new MercatorBoundingBox(coordinate, coordinate1);
    }
    /// <summary>
    /// Edges that only touch give a zero-width or zero-height box that still counts as an
    /// intersection. For example, x ranges [0,2] and [1,3] give [1,2], while [0,1] and [2,3] return
    /// false.
    /// </summary>
    private static bool TryIntersect(MercatorBoundingBox a, MercatorBoundingBox b, out MercatorBoundingBox result)
    {
        double x1 = Math.Max(a.BottomLeft.X, b.BottomLeft.X);
        double x2 = Math.Min(a.TopRight.X, b.TopRight.X);
        double y1 = Math.Max(a.BottomLeft.Y, b.BottomLeft.Y);
        double y2 = Math.Min(a.TopRight.Y, b.TopRight.Y);

        if (x1 > x2 || y1 > y2)
        {
            result = default;
            return false;
        }

        else
        {
            MercatorCoordinate coordinate0 = new MercatorCoordinate(x1, y1),
                coordinate1 = new MercatorCoordinate(x2, y2);
            result = new MercatorBoundingBox(coordinate0, coordinate1);

            return true;
        }
    }
    /// <summary>
    /// Adds the key of every grid cell between the two corner cells, inclusive. The row range takes
    /// the top-right corner's Y as its minimum and the bottom-left corner's Y as its maximum, so
    /// rows are expected to run opposite to latitude; a reversed range throws.
    /// </summary>
    private static void AddKeysForBounds(HashSet<TileKey> keys, TileLevelGrid level, MercatorBoundingBox bounds)
    {
        GeoBoundingBox geoBounds = bounds.ToGeoBoundingBox();
        GridCell2 minCoordinate = new GridCell2(level, geoBounds.BottomLeft);
        GridCell2 maxCoordinate = new GridCell2(level, geoBounds.TopRight);

        int minX = minCoordinate.GetX();
        int minY = maxCoordinate.GetY();
        int maxX = maxCoordinate.GetX();
        int maxY = minCoordinate.GetY();
        if (minX > maxX || minY > maxY)
        {
            throw new InvalidOperationException($"Invalid range for bounds {minX},{minY}->{maxX},{maxY}");
        }

        for (int x = minX; x <= maxX; x++)
        {
            for (int y = minY; y <= maxY; y++)
            {
                TileKey key = TileKeyFactory.FromKeyComponents(new GridCell2(level, x, y));
                keys.Add(key);
            }
        }
    }
    /// <summary>
    /// Only tiles at the level of detail of the first tile are used. Each tile's bounds, shrunk by
    /// the negative padding, are clipped to the view extent, and the cells under the clipped area
    /// are added. An empty input gives an empty set.
    /// </summary>
    private static HashSet<TileKey> GetVisibleQuadKeys(IEnumerable<TileId> visibleTileIds,
        MercatorBoundingBox viewExtent)
    {
        HashSet<TileKey> result = new HashSet<TileKey>();
        TileLevelOfDetail lastLevel = TileLevelOfDetail.Null;
        foreach (TileId tileId in visibleTileIds)
        {
            if (lastLevel == TileLevelOfDetail.Null)
            {
                lastLevel = TileOperations.CalculateLevelOfDetail(tileId);
            }
            if (TileOperations.CalculateLevelOfDetail(tileId) != lastLevel)
            {
                continue;
            }
            MercatorBoundingBox bounds = TileOperations.ToMercatorBoundingBox(TileOperations.ToTilePosition(tileId));
            TileLevelGrid level = MapConstants.ZoomLevelMap[lastLevel];
            if (TryIntersect(Pad(bounds, -2.4953202336653371E-08), viewExtent, out bounds))
            {
                AddKeysForBounds(result, level, bounds);
            }
        }
        return result;
    }

    /// <summary>
    /// Only point records produce features. A point whose grid id matches this grid is looked up
    /// here, and a lookup that throws is logged and skipped. A point owned by another grid is
    /// appended to the caller-supplied merges list for the caller to resolve.
    /// </summary>
    internal static List<MapFeature> BuildFeatures(EntityGrid grid, List<EntityRecord> merges, int languageLcid)
    {
        List<MapFeature> result = new List<MapFeature>();

        foreach (EntityRecord record in grid.Components)
        {
            GeometryCursor geometry = record.GetGeometry();
            FeatureRecord feature = null;

            if (geometry.Type() == GeometryKind.Point)
            {
                if (record.EntityGridId() == grid.GridKey.Grid.QuadTileId)
                {
                    try
                    {
                        feature = grid.FindEntity(record.EntityId());
                    }
                    catch (Exception error)
                    {
                        Debug.LogException(error);
                    }
                }
                else
                {
                    merges.Add(record);
                }
            }

            if (feature != null)
            {
                // Create may return null, and such a record is dropped.
                MapFeature mapFeature = MapFeature.Create(record, grid.GridKey.Grid, feature, grid, languageLcid);

                if (mapFeature != null)
                {
                    result.Add(mapFeature);
                }
            }
        }

        return result;
    }
    /// <summary>
    /// TaskScheduler.FromCurrentSynchronizationContext throws without a context. Each local
    /// function captures its own quadKey, because foreach gives each iteration its own variable.
    /// </summary>
    private void QueueQuadKeys(IEnumerable<TileKey> quadKeys)
    {
        foreach (TileKey quadKey in quadKeys)
        {
            if (!FeatureMap.ContainsKey(quadKey) && !tasks.ContainsKey(quadKey))
            {
                // The fetch runs on the thread pool, and the continuation runs back on the
                // captured context, where the state map and events are touched. The task stored in
                // the dictionary is the continuation.
                tasks.Add(quadKey, Task.Run(RunFetch).ContinueWith(ContinueFetch, TaskScheduler.FromCurrentSynchronizationContext()));
                continue;
                async Task RunFetch()
                {
                    // Double-checked creation: the outer check skips the semaphore once the cache
                    // exists, and the inner check stops a second waiter from creating it again.
                    if (blockCache == null)
                    {
                        await semaphore.WaitAsync().ConfigureAwait(false);
                        try
                        {
                            if (blockCache == null)
                            {
                                try
                                {
                                    ChunkOptions chunkOptions = Application.platform == RuntimePlatform.IPhonePlayer ? ChunkOptions.Compact : ChunkOptions.Default;
                                    Config storageOptions = new Config();
                                    storageOptions.SetConcurrencyLevel(3);
                                    storageOptions.UseDataIndex = true;
                                    DataKind dataKind = DataKind.Standard;
                                    if (isMobilePlatform)
                                    {
                                        dataKind = DataKind.Mobile;
                                    }

                                    SessionClient sessionClient = await sessionInitializer.WaitForClientAsync().ConfigureAwait(false);
                                    // Returns with the cache still null; the finally block still
                                    // releases the semaphore.
                                    if (sessionClient == null)
                                        return;
                                    blockCache = await BlockCache.CreateAsync(sessionClient, storageOptions, dataKind, chunkOptions).ConfigureAwait(false);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                        finally
                        {
                            semaphore.Release();
                        }
                    }

                    // Reached with a null cache when creation threw (the exception is swallowed)
                    // or no client was available; the key then gets no features.
                    if (blockCache == null)
                        return;

                    ItemKey itemKey = await blockCache.FetchChunkAsync(quadKey, Convert.ToInt32(blockCache.GetOwner(), CultureInfo.InvariantCulture), default).ConfigureAwait(false);
                    GridKey<Flag> gridKey = new GridKey<Flag>(quadKey, itemKey.GetIndex(), cacheFlag);
                    EntityGrid grid = await blockCache.LoadEntityGridAsync(itemKey.GetIndex(), itemKey.GetKey(), gridKey, quadKey, null, sectionCache).ConfigureAwait(false);
                    List<EntityRecord> merges = new List<EntityRecord>();
                    TileKey gridQuadKey = grid.GridKey.Grid;
                    List<MapFeature> features = BuildFeatures(grid, merges, languageLcid);
                    Dictionary<TileKey, EntityGrid> grids = new Dictionary<TileKey, EntityGrid>();
                    // The local grids dictionary loads each foreign grid at most once per fetch.
                    // Merged features take this tile's key but read their data from the grid that
                    // owns the entity.
                    foreach (EntityRecord merge in merges)
                    {
                        TileKey mergeQuadKey = new TileKey(merge.EntityGridId());
                        EntityGrid mergeGrid;
                        if (grids.ContainsKey(mergeQuadKey))
                        {
                            mergeGrid = grids[mergeQuadKey];
                        }
                        else
                        {
                            GridKey<Flag> mergeGridKey = new GridKey<Flag>(mergeQuadKey, itemKey.GetIndex(), cacheFlag);
                            mergeGrid = await blockCache.LoadEntityGridAsync(itemKey.GetIndex(), itemKey.GetKey(), mergeGridKey, mergeQuadKey, null, sectionCache).ConfigureAwait(false);
                            grids.Add(mergeQuadKey, mergeGrid);
                        }

                        FeatureRecord featureToMerge = null;
                        try
                        {
                            featureToMerge = mergeGrid.FindEntity(merge.EntityId());
                        }
                        catch (Exception error)
                        {
                            Debug.LogException(error);
                        }

                        if (featureToMerge != null)
                        {
                            MapFeature mapFeature = MapFeature.Create(merge, gridQuadKey, featureToMerge, mergeGrid, languageLcid);
                            if (mapFeature != null)
                            {
                                features.Add(mapFeature);
                            }
                        }
                    }

                    // The estimate is the sum of each feature's MemorySize and is stored with the
                    // entry.
                    long estimatedSize = 0;

                    foreach (MapFeature feature in features)
                    {
                        estimatedSize += feature.MemorySize;
                    }

                    // This write happens on a thread-pool thread, not the captured context.
                    FeatureMap.AddNewEntryWithSize(quadKey, features, estimatedSize, false);
                }

                // Awaiting the parent surfaces any fetch exception so it can be logged. The key
                // becomes Loaded only if it is still Loading and features were stored. A key that
                // left the view keeps its cached features without raising Loaded, and a key with
                // no stored features stays Loading.
                async Task ContinueFetch(Task parentTask)
                {
                    try
                    {
                        await parentTask.ConfigureAwait(true);
                    }
                    catch (Exception error)
                    {
                        Debug.LogException(error);
                    }
                    if (StateMap.TryGetValue(quadKey, out TileState quadState))
                    {
                        if (quadState == TileState.Loading)
                        {
                            if (FeatureMap.ContainsKey(quadKey))
                            {
                                AddQuadKeyToStatus(quadKey);
                            }
                        }
                    }
                    // Removed last, so the key can be queued again, for example after
                    // RequestRefresh.
                    tasks.Remove(quadKey);
                }
            }
        }
    }

    /// <summary>
    /// Disposes the caches and the semaphore once; repeated calls release nothing further.
    /// </summary>
    public void Dispose()
    {
        if (!disposedValue)
        {
            sectionCache?.Dispose();
            semaphore?.Dispose();
            blockCache?.Dispose();
            disposedValue = true;
        }
        GC.SuppressFinalize(this);
    }
}
