/*
 * Loads tile imagery, elevation and 3D model data for a map view. Each Refresh turns the enabled
 * layers and the visible area into a snapshot. Snapshots move through pending, calculating and
 * ready slots under one lock, and only the calculating one is loaded, on a background task.
 * Loading asks each handler, in priority order, which tiles or nearest ancestors it can supply;
 * model tiles take coverage away from imagery and elevation. The main thread calls Drain to apply
 * loaded data within a time budget, and the lookup methods read the newest snapshot. Handlers
 * replaced by a layer change are shut down only after their snapshot completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Geospatial;
using Microsoft.Maps.Unity;
using UnityEngine;

/// <summary>
/// Handles requests for tile data.
/// </summary>
internal sealed class TileLayerLoader : IDisposable
{
    /// <summary>
    /// Factory signature UpdateHandlers uses to build a handler for a layer that has none;
    /// CreateTextureHandler, CreateElevationHandler and CreateModelHandler match it.
    /// </summary>
    public delegate THandler LayerFactory<TLayer, THandler>(TLayer layer)
        where TLayer : TileLayer
        where THandler : TileLayerHandler;

    /// <summary>
    /// Walks up the tile tree stop at this tile: GetAncestorTile and ReplaceWithAncestors never
    /// return or request it.
    /// </summary>
    private static readonly TileId RootTileId = new TileId(1L);
    /// <summary>
    /// Built once and passed to most handler constructors. It holds the 20 tiles of levels 1 and 2.
    /// </summary>
    private static readonly List<TileId> LowLevelTileIds = CreateLowLevelTileIds();
    /// <summary>
    /// Returned by GetTextureSources when no snapshot exists yet, so callers never get null from
    /// it.
    /// </summary>
    private static readonly TextureTileState EmptyTextureSources = new TextureTileState();
    private static readonly ElevationTileCacheList EmptyElevationCaches = new ElevationTileCacheList();
    private static readonly ElevationSourceList EmptyModelSources = new ElevationSourceList();
    /// <summary>
    /// Already-completed empty result awaited for flat terrain, so no elevation tiles are
    /// requested.
    /// </summary>
    private static readonly Task<Dictionary<ElevationTileCache, List<TileId>>> EmptyElevationResult =
        Task.FromResult(new Dictionary<ElevationTileCache, List<TileId>>());

    private readonly SessionInitializer _sessionInitializer;
    /// <summary>
    /// Started in the constructor and shared by the default imagery, elevation and model handlers,
    /// which get the session client from it.
    /// </summary>
    private readonly Task<TileImageryClient> _imageryClientTask;
    private readonly TileSelector _tileSelector;
    private readonly DeveloperKeyValidator _keyValidator;
    /// <summary>
    /// Rents the tile position list for each new snapshot. It shares _tilePositionPool with
    /// _fillTilesRef, and QueueSnapshot and OnSnapshotComplete hand lists back through Release.
    /// </summary>
    private readonly ListPoolRef<List<TilePosition>> _tilePositionsRef;
    private readonly ListPoolRef<List<TilePosition>> _fillTilesRef;

    /// <summary>
    /// Guards the three snapshot slots and _handlersToRelease; it is shared by the background load
    /// and main-thread callers.
    /// </summary>
    private readonly object _stateLock = new object();
    /// <summary>
    /// Created once and readonly, so after Cancel every later load sees an already-cancelled token.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
    /// <summary>
    /// Shared by every handler built here, so together they have at most 8 slots in use at once.
    /// </summary>
    private readonly SemaphoreSlim _concurrencySemaphore = new SemaphoreSlim(8);
    /// <summary>
    /// Active lists hold the enabled layers last applied to handlers. Enabled lists are rebuilt on
    /// each Refresh, and HasLayerChanges compares the two.
    /// </summary>
    private readonly TextureTileLayerList _activeTextureLayers = new TextureTileLayerList();
    private readonly TextureTileLayerList _enabledTextureLayers = new TextureTileLayerList();
    private readonly ElevationTileLayerList _activeElevationLayers = new ElevationTileLayerList();
    private readonly ElevationTileLayerList _enabledElevationLayers = new ElevationTileLayerList();
    private readonly ModelTileLayerList _activeModelLayers = new ModelTileLayerList();
    private readonly ModelTileLayerList _enabledModelLayers = new ModelTileLayerList();
    /// <summary>
    /// Handler lists for the current layers. SynchronizeLayers replaces them only when layers
    /// change, and each snapshot keeps a reference to the lists it was built with.
    /// </summary>
    private TextureTileState _textureSources = new TextureTileState();
    private ElevationTileCacheList _elevationCaches = new ElevationTileCacheList();
    private ElevationSourceList _modelSources = new ElevationSourceList();
    /// <summary>
    /// One handler per layer, kept across refreshes so an unchanged layer keeps its cached data.
    /// Only UpdateHandlers adds or removes entries.
    /// </summary>
    private readonly Dictionary<TextureTileLayer, ImagerySourceBase> _textureHandlers = new Dictionary<TextureTileLayer, ImagerySourceBase>();
    private readonly Dictionary<ElevationTileLayer, ElevationTileCache> _elevationHandlers = new Dictionary<ElevationTileLayer, ElevationTileCache>();
    private readonly Dictionary<ModelTileLayer, CachedElevationSource> _modelHandlers = new Dictionary<ModelTileLayer, CachedElevationSource>();
    /// <summary>
    /// Handlers from completed snapshots that wait to be shut down on the next Refresh or Cancel.
    /// Guarded by _stateLock.
    /// </summary>
    private readonly List<TileLayerHandler> _handlersToRelease = new List<TileLayerHandler>();
    private readonly ListPool<List<TilePosition>> _tilePositionPool = new ListPool<List<TilePosition>>();

    private bool _isDisposed;
    private bool _hasCompletedLoad;
    /// <summary>
    /// Newest request waiting for the current load to finish; at most one waits, and a newer
    /// request replaces it.
    /// </summary>
    private TileLayerSnapshot? _pendingSnapshot;
    /// <summary>
    /// Snapshot being loaded by RunLoad; null when nothing is loading.
    /// </summary>
    private TileLayerSnapshot? _calculatingSnapshot;
    /// <summary>
    /// Last snapshot whose load finished.
    /// </summary>
    private TileLayerSnapshot? _readySnapshot;
    /// <summary>
    /// Incremented whenever a default model source reports a cache update, and captured into each
    /// new snapshot.
    /// </summary>
    private int _tilePropertyVersion;
    private ClientSettings _settings;

    /// <summary>
    /// Reads client settings and starts the session load right away. Handlers created later share
    /// that task and do not block on it here.
    /// </summary>
    public TileLayerLoader(
        SessionInitializer dataServices,
        DeveloperKeyValidator keyValidator,
        TileSelector tileSelector)
    {
        this._sessionInitializer = dataServices ?? throw new ArgumentNullException(nameof(dataServices));
        this.SetSettings(dataServices.GetClientSettings());
        this._imageryClientTask = dataServices.LoadSessionAsync();
        this._keyValidator = keyValidator;
        this._tileSelector = tileSelector;
        this._tilePositionsRef = new ListPoolRef<List<TilePosition>>(this._tilePositionPool);
        this._fillTilesRef = new ListPoolRef<List<TilePosition>>(this._tilePositionPool);
    }

    public ClientSettings GetSettings()
    {
        return this._settings;
    }

    private void SetSettings(ClientSettings settings)
    {
        this._settings = settings;
    }

    /// <summary>
    /// Prefers the pending snapshot, then the calculating one, then the ready one, so callers see
    /// the handlers of the most recent request even before it loads. It falls back to a shared
    /// empty list.
    /// </summary>
    private TextureTileState GetTextureSources()
    {
        lock (this._stateLock)
        {
            if (this._pendingSnapshot.HasValue)
            {
                return this._pendingSnapshot.Value.TextureSources();
            }

            if (this._calculatingSnapshot.HasValue)
            {
                return this._calculatingSnapshot.Value.TextureSources();
            }

            if (this._readySnapshot.HasValue)
            {
                return this._readySnapshot.Value.TextureSources();
            }
        }

        return EmptyTextureSources;
    }

    /// <summary>
    /// Same precedence as GetTextureSources: pending, then calculating, then ready, else the shared
    /// empty list.
    /// </summary>
    private ElevationTileCacheList GetElevationCaches()
    {
        lock (this._stateLock)
        {
            if (this._pendingSnapshot.HasValue)
            {
                return this._pendingSnapshot.Value.ElevationCaches();
            }

            if (this._calculatingSnapshot.HasValue)
            {
                return this._calculatingSnapshot.Value.ElevationCaches();
            }

            if (this._readySnapshot.HasValue)
            {
                return this._readySnapshot.Value.ElevationCaches();
            }
        }

        return EmptyElevationCaches;
    }

    /// <summary>
    /// Same precedence as GetTextureSources: pending, then calculating, then ready, else the shared
    /// empty list.
    /// </summary>
    private ElevationSourceList GetModelSources()
    {
        lock (this._stateLock)
        {
            if (this._pendingSnapshot.HasValue)
            {
                return this._pendingSnapshot.Value.ModelSources();
            }

            if (this._calculatingSnapshot.HasValue)
            {
                return this._calculatingSnapshot.Value.ModelSources();
            }

            if (this._readySnapshot.HasValue)
            {
                return this._readySnapshot.Value.ModelSources();
            }
        }

        return EmptyModelSources;
    }

    /// <summary>
    /// Idle means at least one load has finished, no snapshot waits or loads, and no handler in the
    /// newest lists has pending work.
    /// </summary>
    internal bool IsIdle()
    {
        UnityTaskFactory.AssertOnMainThread();

        if (!this._hasCompletedLoad)
        {
            return false;
        }

        lock (this._stateLock)
        {
            if (this._pendingSnapshot.HasValue || this._calculatingSnapshot.HasValue)
            {
                return false;
            }
        }

        // These getters take the lock again, so the slots can change between the check above and
        // these calls.
        return !this.GetTextureSources().HasPending()
            && !this.GetElevationCaches().HasPending()
            && !this.GetModelSources().HasPending();
    }

    /// <summary>
    /// Dispose resources used by the instance.
    /// </summary>
    public void Dispose()
    {
        if (!this._isDisposed)
        {
            // Task.Dispose throws on a task that has not completed, so a session task still
            // running is left alone.
            if (this._imageryClientTask?.IsCompleted == true)
            {
                this._imageryClientTask.Dispose();
            }

            // Cancel shuts down every handler before the semaphore and token source are disposed.
            this.Cancel();
            this._concurrencySemaphore?.Dispose();
            this._cancellationTokenSource?.Dispose();
            this._isDisposed = true;
        }
    }

    /// <summary>
    /// Cancels any existing tile request and shuts down all handlers.
    /// </summary>
    public void Cancel()
    {
        // Signals the running load first, so awaits stop before their handlers are shut down
        // below.
        this._cancellationTokenSource.Cancel();

        foreach (var handler in this._textureHandlers)
        {
            handler.Value.Shutdown();
        }

        foreach (var handler in this._elevationHandlers)
        {
            handler.Value.Shutdown();
        }

        foreach (var handler in this._modelHandlers)
        {
            handler.Value.Shutdown();
        }

        // Handlers waiting for release also lose their model cache subscription, so a shut-down
        // mesh source no longer bumps _tilePropertyVersion.
        lock (this._stateLock)
        {
            foreach (var handler in this._handlersToRelease)
            {
                if (handler is MeshTileSource meshSource)
                {
                    meshSource.CacheUpdated -= this.OnModelCacheUpdated;
                }

                handler.Shutdown();
            }
            this._handlersToRelease.Clear();
        }
    }

    /// <summary>
    /// Request imagery, terrain and models for the specified view.
    /// </summary>
    public void Refresh(
        List<TileId> tileIds,
        MercatorBoundingBox bounds,
        MercatorBoundingCircle? boundingCircle,
        TileLevelOfDetail levelOfDetail,
        bool addFillTiles,
        MapTerrainType terrainType,
        TextureTileLayerList textureLayers,
        ElevationTileLayerList elevationLayers,
        ModelTileLayerList modelLayers,
        int minLevelOfDetail)
    {
        // Rebuilds handler lists only for layer kinds whose enabled set changed. resourcesToSwap
        // stays null when nothing changed.
        this.SynchronizeLayers(
            textureLayers,
            elevationLayers,
            modelLayers,
            out var resourcesToSwap);

        // Flushes the current lists, which may differ from those of the snapshot still loading.
        this._textureSources?.FlushAll();
        this._elevationCaches?.FlushAll();
        this._modelSources?.FlushAll();

        var tilePositions = this._tilePositionsRef.Rent();
        this._tileSelector.SelectTiles(bounds, boundingCircle, levelOfDetail, tilePositions);

        // More than 1000 selected tiles is treated as an error. The count is logged and the list
        // emptied, so the snapshot requests no main tiles.
        if (tilePositions.Count > 1000)
        {
            Debug.LogError(StringDecoder.Decode(new byte[] { 1, 86, 71, 108, 115, 90, 86, 70, 49, 90, 88, 74, 53, 79, 105, 66, 83, 100, 87, 52, 103, 89, 88, 100, 104, 101, 83, 66, 48, 97, 87, 120, 108, 73, 72, 78, 49, 89, 109, 108, 107, 100, 109, 108, 122, 97, 87, 57, 117, 73, 81, 61, 61 }) + " " + tilePositions.Count);
            tilePositions.Clear();
        }

        // tileIds is an output list for the caller, refilled with the selected positions converted
        // to ids.
        tileIds.Clear();
        foreach (var tile in tilePositions)
        {
            tileIds.Add(TileOperations.ToTileId(tile));
        }

        var fillTiles = this._fillTilesRef.Rent();
        // Cleared on every refresh so a snapshot without fill tiles carries an empty list.
        fillTiles.Clear();

        if (addFillTiles)
        {
            this._tileSelector.SelectFillTiles(bounds, levelOfDetail, fillTiles);
        }

        // The minimum level of detail is clamped to 0..4; for example 7 becomes 4 and -2 becomes
        // 0. It later sets how many levels elevation requests are lifted.
        var snapshot = new TileLayerSnapshot(
            tilePositions,
            fillTiles,
            terrainType,
            this._textureSources,
            this._elevationCaches,
            this._modelSources,
            resourcesToSwap,
            this._tilePropertyVersion,
            Math.Max(0, Math.Min(4, minLevelOfDetail)));
        // The snapshot owns its rented lists from here on. QueueSnapshot either keeps it or
        // releases it.
        this.QueueSnapshot(snapshot);

        // Releases handlers from snapshots that completed before this refresh. They were kept
        // alive until then so a load in progress could still use them.
        lock (this._stateLock)
        {
            foreach (var handler in this._handlersToRelease)
            {
                if (handler is MeshTileSource meshSource)
                {
                    meshSource.CacheUpdated -= this.OnModelCacheUpdated;
                }

                handler.Shutdown();
            }
            this._handlersToRelease.Clear();
        }
    }

    /// <summary>
    /// For each kind (texture, elevation, model) it copies the enabled layers and rebuilds handlers
    /// only if that set changed. Then it records the set as active and collects replaced handlers
    /// into resourcesToSwap. Elevation and model lists are reversed, texture lists are not.
    /// </summary>
    private void SynchronizeLayers(
        TextureTileLayerList textureLayers,
        ElevationTileLayerList elevationLayers,
        ModelTileLayerList modelLayers,
        out List<TileLayerHandler> resourcesToSwap)
    {
        resourcesToSwap = null;

        CopyEnabledLayers(this._enabledTextureLayers, textureLayers);
        if (HasLayerChanges(this._activeTextureLayers, this._enabledTextureLayers))
        {
            resourcesToSwap = new List<TileLayerHandler>();
            this._textureSources = UpdateHandlers<TextureTileLayer, ImagerySourceBase, TextureTileState>(textureLayers, this._textureHandlers, this.CreateTextureHandler, resourcesToSwap, false);
            this._activeTextureLayers.ClearLayers();
            this._activeTextureLayers.AddLayers(this._enabledTextureLayers);
        }

        CopyEnabledLayers(this._enabledElevationLayers, elevationLayers);
        if (HasLayerChanges(this._activeElevationLayers, this._enabledElevationLayers))
        {
            if (resourcesToSwap == null)
            {
                resourcesToSwap = new List<TileLayerHandler>();
            }
            this._elevationCaches = UpdateHandlers<ElevationTileLayer, ElevationTileCache, ElevationTileCacheList>(elevationLayers, this._elevationHandlers, this.CreateElevationHandler, resourcesToSwap, true);
            this._activeElevationLayers.ClearLayers();
            this._activeElevationLayers.AddLayers(this._enabledElevationLayers);
        }

        CopyEnabledLayers(this._enabledModelLayers, modelLayers);
        if (HasLayerChanges(this._activeModelLayers, this._enabledModelLayers))
        {
            if (resourcesToSwap == null)
            {
                resourcesToSwap = new List<TileLayerHandler>();
            }
            this._modelSources = UpdateHandlers<ModelTileLayer, CachedElevationSource, ElevationSourceList>(modelLayers, this._modelHandlers, this.CreateModelHandler, resourcesToSwap, true);
            this._activeModelLayers.ClearLayers();
            this._activeModelLayers.AddLayers(this._enabledModelLayers);
        }
    }

    /// <summary>
    /// Order is kept, so the target lists enabled layers in the caller's order.
    /// </summary>
    private static void CopyEnabledLayers<T>(TileLayerList<T> target, TileLayerList<T> source)
        where T : TileLayer
    {
        target.ClearLayers();
        for (int i = 0; i < source.Count; i++)
        {
            if (source[i].enabled)
            {
                target.AddLayer(source[i]);
            }
        }
    }

    /// <summary>
    /// Reports a change if the counts differ, if any enabled layer has pending changes, or if any
    /// position holds a different layer. For example [A,B] against [B,A] is a change, and [A,B]
    /// against [A,B] with no pending changes is not.
    /// </summary>
    private static bool HasLayerChanges<T>(TileLayerList<T> activeLayers, TileLayerList<T> enabledLayers)
        where T : TileLayer
    {
        if (activeLayers.Count != enabledLayers.Count)
        {
            return true;
        }

        for (int i = 0; i < enabledLayers.Count; i++)
        {
            if (enabledLayers[i].HasPendingChanges())
            {
                return true;
            }
        }

        for (int i = 0; i < enabledLayers.Count; i++)
        {
            if (activeLayers[i] != enabledLayers[i])
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Applies loaded data for a limited amount of time.
    /// </summary>
    public void Drain()
    {
        // Budget of 5 ms per call. The check runs between kinds, so one ApplyAll can run past it.
        var maxDuration = TimeSpan.FromMilliseconds(5d);
        var startTime = DateTime.UtcNow;
        bool hasChanges;

        // Models are applied first, then elevation. Because of the short-circuit on the texture
        // line, textures are applied only in a pass where models and elevation reported no
        // changes.
        do
        {
            hasChanges = this.GetModelSources().ApplyAll();
            if (DateTime.UtcNow - startTime > maxDuration) break;

            hasChanges |= this.GetElevationCaches().ApplyAll();
            if (DateTime.UtcNow - startTime > maxDuration) break;

            hasChanges |= hasChanges || this.GetTextureSources().ApplyAll();
        }
        while (!(DateTime.UtcNow - startTime > maxDuration) && hasChanges && DateTime.UtcNow - startTime < maxDuration);
    }

    /// <summary>
    /// Answers from the newest snapshot. With no snapshot yet it returns true, so nothing is
    /// treated as absent before the first Refresh.
    /// </summary>
    public bool ContainsTile(TileId tileId)
    {
        lock (this._stateLock)
        {
            if (this._pendingSnapshot.HasValue)
            {
                return this._pendingSnapshot.Value.ContainsTile(tileId);
            }

            if (this._calculatingSnapshot.HasValue)
            {
                return this._calculatingSnapshot.Value.ContainsTile(tileId);
            }

            if (this._readySnapshot.HasValue)
            {
                return this._readySnapshot.Value.ContainsTile(tileId);
            }

            return true;
        }
    }

    /// <summary>
    /// Counts entries in the elevation cache lists of the newest snapshot.
    /// </summary>
    public long CachedTileCount()
    {
        return this.GetElevationCaches().TotalSize();
    }

    /// <summary>
    /// Looks the tile up in the elevation cache lists of the newest snapshot.
    /// </summary>
    public bool TryGetTileInfo(TileId tileId, out TextureTileEntry tile)
    {
        return this.GetElevationCaches().TryGetTile(tileId, out tile);
    }

    public List<TextureTileEntry> GetTileInfos(MercatorBoundingBox bounds)
    {
        return this.GetElevationCaches().GetTilesInBounds(bounds);
    }

    /// <summary>
    /// The default layer uses the shared session client. Any other elevation layer gets a cache
    /// bound to that layer.
    /// </summary>
    public ElevationTileCache CreateElevationHandler(ElevationTileLayer layer)
    {
        ElevationTileCache handler;
        if (layer is DefaultElevationTileLayer)
        {
            handler = new ElevationTileLoader(this._imageryClientTask, this._concurrencySemaphore, this, this._keyValidator, LowLevelTileIds);
        }
        else
        {
            handler = new ElevationTileLayerCache(layer, this._concurrencySemaphore, this, this._keyValidator, LowLevelTileIds);
        }

        return handler;
    }

    /// <summary>
    /// Forwards a loaded texture to the texture sources of the newest snapshot.
    /// </summary>
    internal void UpdateTexture(TileId tileId, Texture2D texture, List<TextureTileTarget> targets)
    {
        var textureSources = this.GetTextureSources();
        if (textureSources != null)
        {
            textureSources.UpdateTexture(tileId, texture, targets);
        }
    }

    /// <summary>
    /// Default imagery and traffic layers use the shared session client; traffic is the one kind
    /// built without LowLevelTileIds. Any other layer is served through the layer itself.
    /// </summary>
    public ImagerySourceBase CreateTextureHandler(TextureTileLayer layer)
    {
        if (layer == null)
        {
            throw new ArgumentNullException(nameof(layer));
        }

        ImagerySourceBase handler;
        if (layer is DefaultTextureTileLayer defaultLayer)
        {
            handler = new TextureTileSource(defaultLayer, this._sessionInitializer, this._imageryClientTask, this._concurrencySemaphore, this, this._keyValidator, LowLevelTileIds);
        }
        else if (layer is DefaultTrafficTextureTileLayer trafficLayer)
        {
            handler = new TrafficTileLoader(trafficLayer, this._sessionInitializer, this._imageryClientTask, this._concurrencySemaphore, this, this._keyValidator);
        }
        else
        {
            handler = new TextureTileProvider(layer, this._concurrencySemaphore, this, this._keyValidator, LowLevelTileIds);
        }

        return handler;
    }

    /// <summary>
    /// Searches the model sources of the newest snapshot. isExact comes from the list and tells
    /// whether the data belongs to the tile itself.
    /// </summary>
    public bool TryGetTileEntry(TileId tileId, out TileRenderData data, out bool isExact)
    {
        return this.GetModelSources().TryFindElevation(tileId, out data, out isExact);
    }

    /// <summary>
    /// Searches only ancestor tiles in the model sources of the newest snapshot.
    /// </summary>
    public bool TryGetTileEntryOnly(TileId tileId, out TileRenderData data)
    {
        return this.GetModelSources().TryFindInAncestors(tileId, out data);
    }

    /// <summary>
    /// Only default mesh sources report cache updates here. Removing before adding keeps a single
    /// subscription, and Cancel and Refresh unsubscribe on release.
    /// </summary>
    public CachedElevationSource CreateModelHandler(ModelTileLayer layer)
    {
        CachedElevationSource handler;
        if (layer is DefaultModelTileLayer)
        {
            var meshSource = new MeshTileSource(this._imageryClientTask, this._concurrencySemaphore, this, this._keyValidator, this._sessionInitializer.IsMobilePlatform());
            meshSource.CacheUpdated -= this.OnModelCacheUpdated;
            meshSource.CacheUpdated += this.OnModelCacheUpdated;
            handler = meshSource;
        }
        else
        {
            handler = new ModelTileLayerCache(layer, this._concurrencySemaphore, this, this._keyValidator);
        }

        return handler;
    }

    private void OnModelCacheUpdated(object sender, EventArgs e)
    {
        this._tilePropertyVersion++;
    }

    /// <summary>
    /// First, handlers of layers that need a reset are dropped. Then each enabled layer reuses or
    /// creates and starts a handler, in layer order. Last, handlers whose layer left the list are
    /// dropped. Disabled layers still in the list keep their handler but are left out of the
    /// result. Dropped handlers go to handlersToRelease and are not shut down here.
    /// </summary>
    private static TList UpdateHandlers<TLayer, THandler, TList>(
        TileLayerList<TLayer> layers,
        Dictionary<TLayer, THandler> handlers,
        LayerFactory<TLayer, THandler> factory,
        List<TileLayerHandler> handlersToRelease,
        bool reverse)
        where TLayer : TileLayer
        where THandler : TileLayerHandler
        where TList : TileSourceList<THandler, TLayer>, new()
    {
        for (int i = 0; i < layers.Count; i++)
        {
            var layer = layers[i];
            // The handler leaves the dictionary, so the next loop creates a fresh one for the same
            // layer.
            if (layer.IsResetRequired() && handlers.TryGetValue(layer, out var staleHandler))
            {
                handlers.Remove(layer);
                handlersToRelease.Add(staleHandler);
            }
        }

        var result = new TList { Capacity = layers.Count };
        for (int i = 0; i < layers.Count; i++)
        {
            var layer = layers[i];
            if (layer.enabled)
            {
                if (!handlers.TryGetValue(layer, out var handler))
                {
                    // A new handler is started before it is stored and returned.
                    handler = factory(layer);
                    handler.Start();
                    handlers.Add(layer, handler);
                }

                result.Add(handler);
            }
        }

        // Removed layers are gathered first because the dictionary cannot change while its keys
        // are enumerated.
        List<TLayer> removedLayers = null;
        foreach (var layer in handlers.Keys)
        {
            if (!layers.Contains(layer))
            {
                if (removedLayers == null)
                {
                    removedLayers = new List<TLayer>();
                }
                removedLayers.Add(layer);
            }
        }

        if (removedLayers != null)
        {
            for (int i = 0; i < removedLayers.Count; i++)
            {
                var layer = removedLayers[i];
                if (handlers.TryGetValue(layer, out var removedHandler))
                {
                    handlers.Remove(layer);
                    handlersToRelease.Add(removedHandler);
                }
            }
        }

        // Reversing puts the last layer in the list first, giving it priority when
        // CollectTilesAsync assigns tiles in list order.
        if (reverse)
        {
            result.Reverse();
        }

        return result;
    }

    /// <summary>
    /// Fetch all requested data into memory.
    /// </summary>
    private async void RunLoad(TileLayerSnapshot snapshot)
    {
        try
        {
            await this.LoadSnapshotAsync(snapshot, this._cancellationTokenSource.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
        catch (ThreadAbortException)
        {
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
            throw;
        }
        finally
        {
            // Always runs, so the calculating slot is cleared and the pending snapshot starts even
            // after a failure.
            this.OnSnapshotComplete();
        }
    }

    /// <summary>
    /// Refreshes texture, elevation and model lists one after another, then assigns the main tiles,
    /// then the fill tiles. An UnauthorizedAccessException anywhere here ends the load and triggers
    /// key validation.
    /// </summary>
    private async Task LoadSnapshotAsync(TileLayerSnapshot snapshot, CancellationToken cancellationToken)
    {
        try
        {
            await snapshot.TextureSources().RefreshAllAsync(cancellationToken).ConfigureAwait(false);
            await snapshot.ElevationCaches().RefreshAllAsync(cancellationToken).ConfigureAwait(false);
            await snapshot.ModelSources().RefreshAllAsync(cancellationToken).ConfigureAwait(false);

            // The set drops duplicate positions before they become tile requests; it is reused for
            // the fill tiles.
            var positions = new HashSet<TilePosition>();
            foreach (var position in snapshot.TilePositions())
            {
                positions.Add(position);
            }
            await AssignTilesAsync(snapshot, positions, cancellationToken).ConfigureAwait(false);

            positions.Clear();
            foreach (var position in snapshot.FillTilePositions())
            {
                positions.Add(position);
            }
            await AssignTilesAsync(snapshot, positions, cancellationToken).ConfigureAwait(false);
        }
        catch (UnauthorizedAccessException)
        {
            this._keyValidator.ValidateKey();
        }
    }

    /// <summary>
    /// Tile ids are sorted, then model tiles are found (default terrain only) and requested.
    /// Imagery is requested for tiles no model tile covers, and elevation unless terrain is flat.
    /// </summary>
    private static async Task AssignTilesAsync(
        TileLayerSnapshot snapshot,
        HashSet<TilePosition> positions,
        CancellationToken cancellationToken)
    {
        var tileIds = new List<TileId>(positions.Count);
        foreach (var position in positions)
        {
            tileIds.Add(TileOperations.ToTileId(position));
        }
        tileIds.Sort(TileComparer.Instance);

        var modelTiles = new Dictionary<CachedElevationSource, List<TileId>>();
        // Depth 0 keeps the tile ids as they are; missing tiles fall back to ancestors inside
        // CollectTilesAsync.
        if (snapshot.TerrainType() == MapTerrainType.Default)
        {
            await CollectTilesAsync(snapshot.ModelSources(), tileIds, modelTiles, 0, cancellationToken).ConfigureAwait(false);
        }

        foreach (var pair in modelTiles)
        {
            pair.Key.RequestTiles(pair.Value);
        }

        var textureSources = snapshot.TextureSources();
        if (textureSources != null && textureSources.Count > 0)
        {
            // Tiles covered by models do not need imagery.
            var remainingTileIds = new List<TileId>(tileIds);
            // A tile is dropped if it equals a model tile or lies below one. For example, a model
            // tile found at level 13 removes its level 15 descendants from imagery.
            foreach (var pair in modelTiles)
            {
                foreach (var modelTileId in pair.Value)
                {
                    for (int i = remainingTileIds.Count - 1; i >= 0; i--)
                    {
                        var tileId = remainingTileIds[i];
                        if (tileId == modelTileId || modelTileId.IsParentOf(tileId))
                        {
                            remainingTileIds.RemoveAt(i);
                        }
                    }
                }
            }

            // Each texture source gets the same remaining list.
            RequestTextureTiles(remainingTileIds, textureSources);
        }

        Dictionary<ElevationTileCache, List<TileId>> elevationTiles;
        if (snapshot.TerrainType() == MapTerrainType.Flat)
        {
            elevationTiles = await EmptyElevationResult.ConfigureAwait(false);
        }
        else
        {
            elevationTiles = await ResolveElevationTilesAsync(snapshot, tileIds, modelTiles, cancellationToken).ConfigureAwait(false);
        }

        foreach (var pair in elevationTiles)
        {
            // Null keys are skipped; CollectTilesAsync never adds one.
            pair.Key?.RequestTiles(pair.Value);
        }
    }

    /// <summary>
    /// Returns elevation tiles per cache. With model tiles present, covered tiles are removed, and
    /// those deeper than level 12 get their level 12 ancestor requested at full depth. The rest are
    /// collected after lifting by the snapshot's minimum level. With no model tiles, the caller's
    /// list is used directly and may be changed.
    /// </summary>
    private static async Task<Dictionary<ElevationTileCache, List<TileId>>> ResolveElevationTilesAsync(
        TileLayerSnapshot snapshot,
        List<TileId> tileIds,
        Dictionary<CachedElevationSource, List<TileId>> modelTiles,
        CancellationToken cancellationToken)
    {
        var result = new Dictionary<ElevationTileCache, List<TileId>>();
        var elevationCaches = snapshot.ElevationCaches();

        bool hasModelTiles = false;
        // Stops at the first non-empty list, so the flag ends true if any model source found a
        // tile.
        foreach (var pair in modelTiles)
        {
            hasModelTiles = pair.Value != null && pair.Value.Count > 0;
            if (hasModelTiles)
            {
                break;
            }
        }

        var remainingTileIds = hasModelTiles ? new List<TileId>(tileIds) : tileIds;
        var parentTileIds = hasModelTiles ? new List<TileId>() : null;

        if (hasModelTiles)
        {
            // Tiles beneath a model tile above level 12 use their level 12 ancestor for elevation.
            foreach (var tileId in tileIds)
            {
                bool found = false;
                // For example, a level 15 tile below a model tile adds its level 12 ancestor once,
                // however many such tiles share it.
                if (TileOperations.CalculateLevelOfDetail(tileId).Value > 12)
                {
                    foreach (var pair in modelTiles)
                    {
                        foreach (var modelTileId in pair.Value)
                        {
                            if (modelTileId.Equals(tileId) || modelTileId.IsParentOf(tileId))
                            {
                                if (TileOperations.TryGetParent(tileId, new TileLevelOfDetail(12), out var parentTileId))
                                {
                                    if (!parentTileIds.Contains(parentTileId))
                                    {
                                        parentTileIds.Add(parentTileId);
                                    }

                                    found = true;
                                    break;
                                }
                            }
                        }

                        if (found)
                        {
                            break;
                        }
                    }
                }
            }

            foreach (var pair in modelTiles)
            {
                foreach (var modelTileId in pair.Value)
                {
                    for (int i = remainingTileIds.Count - 1; i >= 0; i--)
                    {
                        var tileId = remainingTileIds[i];
                        if (tileId == modelTileId || modelTileId.IsParentOf(tileId))
                        {
                            remainingTileIds.RemoveAt(i);
                        }
                    }
                }
            }

            // The level 12 ancestors are collected separately below, so they are taken out here to
            // avoid asking for them twice.
            foreach (var parentTileId in parentTileIds)
            {
                remainingTileIds.Remove(parentTileId);
            }
        }

        if (parentTileIds != null)
        {
            // The ancestors go first into the shared result, so the next call treats tiles they
            // already cover as found.
            await CollectTilesAsync(elevationCaches, parentTileIds, result, 0, cancellationToken).ConfigureAwait(false);
        }

        await CollectTilesAsync(elevationCaches, remainingTileIds, result, snapshot.MinLevelOfDetail(), cancellationToken).ConfigureAwait(false);

        return result;
    }

    /// <summary>
    /// Assigns each tile to the first handler in list order that has it or its nearest ancestor. A
    /// positive depth first lifts every tile that many levels, dropping ones already in results.
    /// Each handler then skips tiles covered by earlier handlers, asks HasTile for each, and
    /// retries parents of tiles not found. That continues until none remain. Results accumulate in
    /// the dictionary passed in.
    /// </summary>
    private static async Task<Dictionary<T, List<TileId>>> CollectTilesAsync<T>(
        List<T> handlers,
        List<TileId> tileIds,
        Dictionary<T, List<TileId>> results,
        int depth,
        CancellationToken cancellationToken)
        where T : TileLayerHandler
    {
        if (depth > 0)
        {
            // A null handler means no missing-tile checks. The caller's list itself is replaced
            // with ancestors.
            ReplaceWithAncestors(tileIds, results, default(T), depth);
        }

        for (int i = 0; i < handlers.Count; i++)
        {
            var handler = handlers[i];
            if (handler == null)
            {
                continue;
            }

            // An existing entry from an earlier call on the same dictionary is extended rather
            // than replaced.
            results.TryGetValue(handler, out var handlerTiles);
            var pendingTileIds = tileIds.ToList();
            RemoveCoveredTiles(pendingTileIds, i, results, handlers);

            // Ends because every round drops found, missing or root-bound tiles and moves the rest
            // one level up.
            while (pendingTileIds.Count > 0)
            {
                foreach (var tileId in pendingTileIds)
                {
                    if (handler.IsTileMissing(tileId))
                    {
                        continue;
                    }

                    // Awaited one tile at a time, so tiles are checked in order.
                    if (await handler.HasTile(tileId, cancellationToken).ConfigureAwait(false))
                    {
                        if (handlerTiles == null)
                        {
                            handlerTiles = new List<TileId> { tileId };
                            // Found tiles go into results at once, so the ancestor step below
                            // drops them and any tile whose parent was already found.
                            results.Add(handler, handlerTiles);
                        }
                        else
                        {
                            handlerTiles.Add(tileId);
                        }
                    }
                }

                // Try the parents of tiles that were not found.
                ReplaceWithAncestors(pendingTileIds, results, handler, 1);
            }

            if (handlerTiles != null)
            {
                handlerTiles.Sort(TileComparer.Instance);
            }
        }

        return results;
    }

    /// <summary>
    /// handlerCount is the index of the current handler; only handlers before it count. A tile is
    /// removed when an earlier handler found it or one of its ancestors.
    /// </summary>
    private static void RemoveCoveredTiles<T>(
        List<TileId> tileIds,
        int handlerCount,
        Dictionary<T, List<TileId>> results,
        List<T> handlers)
        where T : TileLayerHandler
    {
        for (int k = 0; k < handlerCount; k++)
        {
            if (!results.TryGetValue(handlers[k], out var handlerTiles) || handlerTiles.Count <= 0)
            {
                continue;
            }

            for (int i = 0; i < tileIds.Count; i++)
            {
                var tileId = tileIds[i];

                bool covered = false;
                for (int j = 0; j < handlerTiles.Count; j++)
                {
                    if (handlerTiles[j] == tileId || handlerTiles[j].IsParentOf(tileId))
                    {
                        covered = true;
                        break;
                    }
                }

                if (covered)
                {
                    tileIds.RemoveAtFast(i);
                    // Stepping back makes the loop re-examine index i after the removal.
                    i--;
                }
            }

            handlerTiles.Sort(TileComparer.Instance);
        }
    }

    private static void RequestTextureTiles(IReadOnlyList<TileId> tileIds, TextureTileState textureSources)
    {
        foreach (var source in textureSources)
        {
            source?.RequestTiles(tileIds);
        }
    }

    /// <summary>
    /// If a snapshot is pending, a different one replaces it and the old one is released; an equal
    /// one is dropped. If one is loading, a different one becomes pending. Otherwise it starts
    /// loading unless it equals the ready one. Every dropped or replaced snapshot returns its
    /// rented lists.
    /// </summary>
    private void QueueSnapshot(TileLayerSnapshot snapshot)
    {
        lock (this._stateLock)
        {
            if (this._pendingSnapshot.HasValue)
            {
                if (!this._pendingSnapshot.Value.Equals(snapshot))
                {
                    this._pendingSnapshot.Value.Release(this._tilePositionsRef, this._fillTilesRef);
                    this._pendingSnapshot = snapshot;
                    return;
                }

                snapshot.Release(this._tilePositionsRef, this._fillTilesRef);
                return;
            }

            if (this._calculatingSnapshot.HasValue)
            {
                if (!this._calculatingSnapshot.Value.Equals(snapshot))
                {
                    this._pendingSnapshot = snapshot;
                    return;
                }

                snapshot.Release(this._tilePositionsRef, this._fillTilesRef);
                return;
            }

            if (!this._readySnapshot.HasValue || !this._readySnapshot.Value.Equals(snapshot))
            {
                this._calculatingSnapshot = snapshot;
                this.StartLoad(snapshot);
                return;
            }

            snapshot.Release(this._tilePositionsRef, this._fillTilesRef);
        }
    }

    /// <summary>
    /// Releases the old ready snapshot, promotes the finished one and queues its replaced handlers
    /// for release. Then it starts the pending snapshot, if any, so at most one load runs at a
    /// time.
    /// </summary>
    private void OnSnapshotComplete()
    {
        lock (this._stateLock)
        {
            if (this._readySnapshot.HasValue)
            {
                this._readySnapshot.Value.Release(this._tilePositionsRef, this._fillTilesRef);
            }

            this._readySnapshot = this._calculatingSnapshot;

            if (this._calculatingSnapshot.HasValue && this._calculatingSnapshot.Value.HandlersToRelease() != null)
            {
                this._handlersToRelease.AddRange(this._calculatingSnapshot.Value.HandlersToRelease());
            }

            this._calculatingSnapshot = this._pendingSnapshot;
            this._pendingSnapshot = null;

            if (this._calculatingSnapshot.HasValue)
            {
                this.StartLoad(this._calculatingSnapshot.Value);
            }
        }

        // Set outside the lock; IsIdle reads it on the main thread.
        this._hasCompletedLoad = true;
    }

    private void StartLoad(TileLayerSnapshot snapshot)
    {
        // RunLoad returns void, so this task ends at RunLoad's first await; completion is tracked
        // through OnSnapshotComplete, not this task.
        Task.Run(() => this.RunLoad(snapshot));
    }

    /// <summary>
    /// For each tile it removes one marked missing by the handler, one already in results, or one
    /// with no usable ancestor. Tiles whose ancestor is already in results are removed as well;
    /// every other tile is replaced by its ancestor depth levels up. The list is then deduplicated,
    /// since siblings share a parent.
    /// </summary>
    private static void ReplaceWithAncestors<T>(
        List<TileId> tileIds,
        Dictionary<T, List<TileId>> results,
        T handler,
        int depth)
        where T : TileLayerHandler
    {
        for (int i = 0; i < tileIds.Count; i++)
        {
            var tileId = tileIds[i];
            if (handler != null && handler.IsTileMissing(tileId))
            {
                tileIds.RemoveAtFast(i);
                i--;
                continue;
            }

            bool alreadyFound = false;
            foreach (var pair in results)
            {
                if (pair.Value != null && pair.Value.Contains(tileId))
                {
                    alreadyFound = true;
                    break;
                }
            }

            if (alreadyFound)
            {
                tileIds.RemoveAtFast(i);
                i--;
                continue;
            }

            var ancestorTileId = GetAncestorTile(tileId, depth);
            if (ancestorTileId == TileId.Null ||
                ancestorTileId == RootTileId ||
                (handler != null && handler.IsTileMissing(tileId)))
            {
                tileIds.RemoveAtFast(i);
                i--;
                continue;
            }

            foreach (var pair in results)
            {
                if (pair.Value != null && pair.Value.Contains(ancestorTileId))
                {
                    alreadyFound = true;
                    break;
                }
            }

            if (alreadyFound)
            {
                tileIds.RemoveAtFast(i);
                i--;
            }
            else
            {
                tileIds[i] = ancestorTileId;
            }
        }

        tileIds.RemoveDuplicateTileIds();
    }

    /// <summary>
    /// Walks up depth parents and gives TileId.Null if a parent is missing or would be the root.
    /// Depth 0 gives the tile itself, and depth 2 from a level 5 tile gives its level 3 ancestor.
    /// </summary>
    internal static TileId GetAncestorTile(TileId tileId, int depth)
    {
        var current = tileId;
        for (int i = 0; i < depth; i++)
        {
            if (!current.TryGetParent(out var parent) || parent == RootTileId)
            {
                current = TileId.Null;
                break;
            }

            current = parent;
        }

        return current;
    }

    /// <summary>
    /// Level 1 has 2x2 tiles and level 2 has 4x4, so the list holds 4 + 16 = 20 ids.
    /// </summary>
    private static List<TileId> CreateLowLevelTileIds()
    {
        var tileIds = new List<TileId>();
        for (int level = 1; level <= 2; level++)
        {
            var levelOfDetail = new TileLevelOfDetail(level);
            int size = 1 << level;
            for (int x = 0; x < size; x++)
            {
                for (int y = 0; y < size; y++)
                {
                    tileIds.Add(TileOperations.ToTileId(new TilePosition(levelOfDetail, x, y)));
                }
            }
        }

        return tileIds;
    }
}
