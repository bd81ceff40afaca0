using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Tile Data Source for HTTP Endpoints
/// </summary>
internal class BlockCache : GridChunkCache
{
    private static readonly Dictionary<DataKind, string> DescriptionsByKind = new Dictionary<DataKind, string>
    {
        { DataKind.Models, StringDecoder.Decode(new byte[] { 1, 98, 71, 70, 117, 90, 71, 49, 104, 99, 109, 116, 122, 76, 109, 90, 115, 100, 65, 61, 61 }) },
        { DataKind.Terrain25Sp, StringDecoder.Decode(new byte[] { 1, 100, 87, 53, 112, 90, 109, 108, 108, 90, 67, 53, 109, 98, 72, 81, 61 }) },
        { DataKind.Terrain25Arm, StringDecoder.Decode(new byte[] { 1, 100, 87, 53, 112, 90, 109, 108, 108, 90, 67, 53, 109, 98, 72, 81, 61 }) },
        { DataKind.Terrain, StringDecoder.Decode(new byte[] { 1, 100, 87, 53, 112, 90, 109, 108, 108, 90, 67, 53, 109, 98, 72, 81, 61 }) },
        { DataKind.TerrainArm, StringDecoder.Decode(new byte[] { 1, 100, 87, 53, 112, 90, 109, 108, 108, 90, 67, 53, 109, 98, 72, 81, 61 }) },
        { DataKind.TerrainSp, StringDecoder.Decode(new byte[] { 1, 100, 87, 53, 112, 90, 109, 108, 108, 90, 67, 53, 109, 98, 72, 81, 61 }) },
        { DataKind.Standard, StringDecoder.Decode(new byte[] { 1, 100, 87, 53, 112, 90, 109, 108, 108, 90, 67, 53, 109, 98, 72, 81, 61 }) },
        { DataKind.Mobile, StringDecoder.Decode(new byte[] { 1, 100, 87, 53, 112, 90, 109, 108, 108, 90, 67, 53, 109, 98, 72, 81, 61 }) },
    };

    private Action<int> OnLayerChanged;

    private CoverageStore generation;

    private LoaderBase odvsDataProvider;

    private bool isCompressed;

    private long fileOffsetOfOdvs;

    private long archiveFileSize;

    private DataKind dataKind;

    private ChunkOptions maspDataProtocol;

    private Action<string> DebugLogEvent;

    private readonly SemaphoreSlim lockObject = new SemaphoreSlim(1);

    private readonly ConcurrentDictionary<int, Dictionary<TileKey, int>> dataVersions =
                                new ConcurrentDictionary<int, Dictionary<TileKey, int>>();

    /// <summary>
    /// Adds a listener for debug log messages
    /// </summary>
    /// <param name="listener">The listener to add</param>
    protected virtual void AddLogListener(Action<string> listener)
    {
        Action<string> current = this.DebugLogEvent;
        Action<string> observed;
        do
        {
            observed = current;
            var combined = (Action<string>)Delegate.Combine(observed, listener);
            current = Interlocked.CompareExchange(ref this.DebugLogEvent, combined, observed);
        }
        while (current != observed);
    }

    /// <summary>
    /// Removes a listener for debug log messages
    /// </summary>
    /// <param name="listener">The listener to remove</param>
    protected virtual void RemoveLogListener(Action<string> listener)
    {
        Action<string> current = this.DebugLogEvent;
        Action<string> observed;
        do
        {
            observed = current;
            var remaining = (Action<string>)Delegate.Remove(observed, listener);
            current = Interlocked.CompareExchange(ref this.DebugLogEvent, remaining, observed);
        }
        while (current != observed);
    }

    /// <summary>
    /// This api will create an instance of BlockCache.
    /// </summary>
    /// <param name="dataRetriever">The data retriever</param>
    /// <param name="config">The configuration</param>
    /// <param name="dataType">The data type</param>
    /// <param name="providerProtocol">The protocol of provider</param>
    /// <returns>The tile data source</returns>
    public async static Task<BlockCache> CreateAsync(
        DataRetriever2 dataRetriever,
        Config config,
        DataKind dataType,
        ChunkOptions providerProtocol = default)
    {
        if (dataRetriever == null)
        {
            throw new ArgumentNullException(nameof(dataRetriever));
        }

        if (config == null)
        {
            throw new ArgumentNullException(nameof(config));
        }

        return await BuildAsync(
                        dataRetriever.GetGenerations(),
                        new ModuleFetcher(dataRetriever),
                        config,
                        dataType,
                        providerProtocol)
                     .ConfigureAwait(false);
    }

    /// <summary>
    /// This api is used to create BlockCache
    /// </summary>
    /// <param name="generations">The generations instance</param>
    /// <param name="odvsDataProvider">The data provider</param>
    /// <param name="config">The configuration</param>
    /// <param name="dataType">The data type</param>
    /// <param name="providerProtocol">The protocol of provider</param>
    /// <returns>The 3D data source</returns>
    [Obsolete("Use Create method with a GenerationDataRetriever instead of this constructor")]
    public async static Task<BlockCache> CreateLegacyAsync(
        CoverageStore generations,
        LoaderBase odvsDataProvider,
        Config config,
        DataKind dataType,
        ChunkOptions providerProtocol = default)
    {
        if (generations == null)
        {
            throw new ArgumentNullException(nameof(generations));
        }

        if (odvsDataProvider == null)
        {
            throw new ArgumentNullException(nameof(odvsDataProvider));
        }

        if (config == null)
        {
            throw new ArgumentNullException(nameof(config));
        }

        return await BuildAsync(
                        generations,
                        odvsDataProvider,
                        config,
                        dataType,
                        providerProtocol)
                     .ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Gets the current place directory
    /// </summary>
    /// <returns>The place directory</returns>
    public PlaceDirectory GetSnapshot()
    {
        return this.GetEncoding();
    }

    /// <summary>
    /// This api is used to create BlockCache
    /// </summary>
    /// <param name="generations">The generations instance</param>
    /// <param name="dataProvider">The data provider</param>
    /// <param name="config">The configuration</param>
    /// <param name="dataType">The data type</param>
    /// <param name="providerProtocol">The protocol of provider</param>
    /// <returns>The 3D data source</returns>
    private async static Task<BlockCache> BuildAsync(
        CoverageStore generations,
        LoaderBase dataProvider,
        Config config,
        DataKind dataType,
        ChunkOptions providerProtocol)
    {
        var newDataSource = new BlockCache
        {
            generation = generations,
            odvsDataProvider = dataProvider,
        };

        newDataSource.SetCacheName(config.PackageName);
        newDataSource.SetUsePool(config.UsePool);
        newDataSource.SetDescription(DescriptionsByKind[dataType]);
        newDataSource.isCompressed = config.IsCompressed;
        newDataSource.maspDataProtocol = providerProtocol;

        if ((dataType == DataKind.Terrain25Sp) || (dataType == DataKind.Terrain25Arm))
        {
            newDataSource.fileOffsetOfOdvs = config.TerrainFileOffset;
            newDataSource.archiveFileSize = config.TerrainArchiveSize;
        }
        else
        {
            newDataSource.fileOffsetOfOdvs = config.FileOffset;
            newDataSource.archiveFileSize = config.ArchiveSize;
        }

        if (config.UseDataIndex)
        {
            int indexVersion = config.IndexVersion;
            ChunkIndexMessage indexMessage = await dataProvider.GetResourceAsync(dataType, indexVersion, default(CancellationToken)).ConfigureAwait(false);
            newDataSource.SetOwner(indexMessage.Indexes().First(entry => entry.Id() == (ushort)dataType).Offset.ToString(CultureInfo.InvariantCulture));
        }
        else if (config.OwnerId != 0)
        {
            newDataSource.SetOwner(config.OwnerId.ToString(CultureInfo.InvariantCulture));
        }

        if (!string.IsNullOrEmpty(config.CustomUrl))
        {
            throw new NotSupportedException();
        }

        await newDataSource.LoadEntityLoaderAsync().ConfigureAwait(false);

        newDataSource.dataKind = dataType;

        await newDataSource.PrepareAsync(default(CancellationToken)).ConfigureAwait(false);

        return newDataSource;
    }

    /// <summary>
    /// Fetches a file from the server and opens it as a binary data file
    /// </summary>
    /// <param name="path">The file path</param>
    /// <returns>The reader of the opened file</returns>
    private async Task<BinaryReader> FetchFileAsync(string path)
    {
        var parameters = new OrderedDictionary();
        parameters[StringDecoder.Decode(new byte[] { 1, 90, 72, 77, 61 })] = StringDecoder.Decode(new byte[] { 1, 90, 72, 78, 102, 89, 109, 70, 122, 90, 87, 49, 104, 99, 65, 61, 61 });

        int resolvedVersion = await this.generation.GetVersionAsync(
                                    new ServiceRequest(StringDecoder.Decode(new byte[] { 1, 99, 110, 90, 109, 98, 119, 61, 61 }), parameters),
                                    default(CancellationToken)).ConfigureAwait(false);

        using (BinaryReader archiveData = await this.odvsDataProvider.FetchPayloadAsync(
                                                resolvedVersion,
                                                "2",
                                                StringDecoder.Decode(new byte[] { 1, 90, 72, 78, 102, 89, 109, 70, 122, 90, 87, 49, 104, 99, 70, 57, 111, 90, 87, 70, 107, 98, 87, 57, 105 }),
                                                default(CancellationToken)).ConfigureAwait(false))
        {
            return BinaryDataFile.OpenReader(archiveData, path);
        }
    }

    /// <summary>
    /// Loads the entity loader and registers it as the only segment
    /// </summary>
    /// <returns>A task that is completed when the loader has been loaded</returns>
    private async Task LoadEntityLoaderAsync()
    {
        this.SetSegments(new Dictionary<string, CacheEntry>(1));

        EntityLoader loader = null;
        try
        {
            loader = new EntityLoader();
            loader.AttachHost(this);
            loader.SetCompressed(true);

            using (BinaryReader reader = await this.FetchFileAsync(this.GetDescription()).ConfigureAwait(false))
            {
                loader.ReadFrom(reader);
            }

            this.GetSegments()[loader.GetName()] = (CacheEntry)loader;
            this.SetEncoding((PlaceDirectory)loader.GetRootEntity());
            this.OnLayerChanged = loader.EvictPart;
            loader = null;
        }
        finally
        {
            loader?.Dispose();
        }
    }

    /// <summary>
    /// Raises the debug log event
    /// </summary>
    /// <param name="message">The message</param>
    protected void RaiseLogMessage(string message)
    {
        this.DebugLogEvent?.Invoke(message);
    }

    /// <summary>
    /// Gets the revision of the data source
    /// </summary>
    /// <returns>Always null</returns>
    public override string GetRevision()
    {
        return null;
    }

    /// <summary>
    /// Loads the schemas from the server.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token</param>
    /// <returns>A task that is completed when the schemas have been loaded</returns>
    protected override async Task PrepareAsync(CancellationToken cancellationToken = default)
    {
        var parameters = new OrderedDictionary();
        parameters[StringDecoder.Decode(new byte[] { 1, 98, 50, 82, 122 })] = StringDecoder.Decode(new byte[] { 1, 98, 50, 82, 122, 88, 51, 78, 106, 97, 71, 86, 116, 89, 81, 61, 61 });

        int schemaVersion = await this.generation.GetVersionAsync(
                                new ServiceRequest(StringDecoder.Decode(new byte[] { 1, 98, 50, 82, 50, 99, 119, 61, 61 }), parameters),
                                cancellationToken).ConfigureAwait(false);

        Dictionary<int, SchemaModel> schemas = await this.odvsDataProvider.GetModulesAsync(schemaVersion, cancellationToken).ConfigureAwait(false);
        this.SetSchemas(schemas);
    }

    /// <summary>
    /// This api will request tile from the server.
    /// </summary>
    /// <param name="tile">It specifies the tile information</param>
    /// <param name="dataVersion">It represents the data version value</param>
    /// <param name="cancellationToken">The cancellation token</param>
    /// <returns>It will returns the tile request response</returns>
    public override async Task<ItemKey> FetchChunkAsync(TileKey tile, int dataVersion, CancellationToken cancellationToken = default)
    {
        if (dataVersion <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(dataVersion));
        }

        await this.lockObject.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (!this.dataVersions.ContainsKey(dataVersion))
            {
                var result = await this.LoadDataVersions(dataVersion).ConfigureAwait(false);
                if (!result)
                {
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, StringDecoder.Decode(new byte[] { 1, 82, 50, 86, 117, 90, 88, 74, 104, 98, 67, 66, 119, 99, 109, 57, 105, 98, 71, 86, 116, 73, 72, 74, 108, 100, 72, 74, 112, 90, 88, 90, 112, 98, 109, 99, 103, 89, 50, 104, 49, 98, 109, 115, 103, 97, 87, 53, 107, 90, 88, 103, 103, 90, 109, 57, 121, 73, 71, 82, 104, 100, 71, 70, 87, 90, 88, 74, 122, 97, 87, 57, 117, 73, 72, 115, 119, 102, 81, 61, 61 }), dataVersion));
                }
            }
        }
        finally
        {
            this.lockObject.Release();
        }

        var version = this.dataVersions[dataVersion];
        var resultTile = FindAvailableKey(tile, version);

        return resultTile != TileKey.EmptyTile
            ? new ItemKey(resultTile, version[resultTile])
            : default(ItemKey);
    }

    /// <summary>
    /// Request a block from server
    /// </summary>
    /// <param name="chunkIndex">The chunk index</param>
    /// <param name="blockKey">The block key</param>
    /// <param name="sink">The grid that receives the flags</param>
    /// <param name="boundingKey">The bounding key</param>
    /// <param name="chunkOptions">The performance counters</param>
    /// <param name="chunkCache">The chunk cache</param>
    /// <returns>Returns the block</returns>
    public override async Task<EntityGrid> LoadEntityGridAsync(int chunkIndex, TileKey blockKey, GridKey<Flag> sink, TileKey boundingKey, PerfCounters chunkOptions, ChunkMap<long, DataSection> chunkCache)
    {
        if (chunkCache == null)
        {
            throw new ArgumentNullException(nameof(chunkCache));
        }

        long uniqueIdForData = ((long)chunkIndex << 32) | blockKey.QuadTileId;

        try
        {
            if (chunkCache.TryGetValue(uniqueIdForData, out DataSection sectionFromCache) && sectionFromCache != null && sectionFromCache.GetData() != null)
            {
                return this.BuildChunk(sectionFromCache, chunkIndex, sink, chunkOptions, this.maspDataProtocol);
            }
        }
        catch (Exception e)
        {
            this.RaiseLogMessage($"Exception in in-memory block. Falling back to the disk. Exception message: {e.Message}. Stack Trace: {e.StackTrace}");
        }

        var electronDataResponse = await this.odvsDataProvider.GetBundleAsync(this.dataKind, chunkIndex, blockKey, default(CancellationToken)).ConfigureAwait(false);

        foreach (var electronDataChunk in electronDataResponse.Chunks())
        {
            foreach (var chunk in electronDataChunk.Parts())
            {
                if (chunk.Kind() == MemberKind.FullChunkData)
                {
                    var sectionInCache = FromFullChunk(chunk as FullChunkDataPart, this.maspDataProtocol);
                    chunkCache.AddNewEntryWithSize(
                        uniqueIdForData,
                        sectionInCache,
                        sectionInCache.GetSerializedSize(),
                        false);

                    return this.BuildChunk(sectionInCache, chunkIndex, sink, chunkOptions, this.maspDataProtocol);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Load the data versions for a particular data version
    /// </summary>
    /// <param name="dataVersion">The data version</param>
    /// <returns>It returns whether new versions were loaded, or not</returns>
    private async Task<bool> LoadDataVersions(int dataVersion)
    {
        bool loaded = false;

        this.RaiseLogMessage(string.Format(CultureInfo.InvariantCulture, StringDecoder.Decode(new byte[] { 1, 82, 71, 70, 48, 89, 83, 66, 48, 101, 88, 66, 108, 73, 69, 108, 69, 79, 105, 66, 55, 77, 72, 48, 61 }), this.dataKind));
        this.RaiseLogMessage(string.Format(CultureInfo.InvariantCulture, StringDecoder.Decode(new byte[] { 1, 85, 72, 74, 108, 99, 71, 70, 121, 97, 87, 53, 110, 73, 72, 82, 118, 73, 71, 120, 118, 89, 87, 81, 103, 90, 71, 70, 48, 89, 83, 66, 112, 98, 109, 82, 108, 101, 67, 66, 109, 98, 51, 73, 103, 90, 71, 70, 48, 89, 83, 66, 50, 90, 88, 74, 122, 97, 87, 57, 117, 73, 72, 115, 119, 102, 81, 61, 61 }), dataVersion));

        var versions = await this.odvsDataProvider.GetDocumentAsync(this.dataKind, dataVersion, default(CancellationToken)).ConfigureAwait(false);

        if (versions == null)
        {
            return false;
        }

        foreach (var entry in versions.Entries())
        {
            byte[] versionsArray = PayloadDecoder.Decode(entry.DataIndexFom, this.maspDataProtocol);
            var versionSources = ChunkItem.ReadChunks(versionsArray, 0, versionsArray.Length, EmptySchema());

            Dictionary<TileKey, int> versionsData = new Dictionary<TileKey, int>();
            foreach (var versionSource in versionSources)
            {
                versionsData.Add(new TileKey(versionSource.ChunkId), versionSource.DataVersion);
            }

            if (!this.dataVersions.ContainsKey(entry.DataVersion()))
            {
                this.dataVersions.TryAdd(entry.DataVersion(), versionsData);
                loaded = true;
            }
        }

        if (loaded)
        {
            this.RaiseLogMessage(string.Format(CultureInfo.InvariantCulture, StringDecoder.Decode(new byte[] { 1, 82, 71, 70, 48, 89, 83, 66, 112, 98, 109, 82, 108, 101, 67, 66, 119, 98, 51, 66, 49, 98, 71, 70, 48, 90, 87, 81, 115, 73, 71, 78, 118, 100, 87, 53, 48, 80, 88, 115, 119, 102, 81, 61, 61 }), this.dataVersions.Count));
        }
        else
        {
            this.RaiseLogMessage(StringDecoder.Decode(new byte[] { 1, 82, 71, 70, 48, 89, 83, 66, 112, 98, 109, 82, 108, 101, 67, 66, 106, 98, 50, 53, 48, 89, 87, 108, 117, 99, 121, 66, 117, 98, 121, 66, 116, 89, 88, 66, 119, 97, 87, 53, 110, 99, 121, 52, 61 }));
        }

        return loaded;
    }

    /// <summary>
    /// Finds the given key or the nearest ancestor that has a version
    /// </summary>
    /// <param name="tile">The requested tile</param>
    /// <param name="versions">The known versions</param>
    /// <returns>The found key, or the empty key</returns>
    private static TileKey FindAvailableKey(TileKey tile, Dictionary<TileKey, int> versions)
    {
        TileKey current = tile;
        do
        {
            if (versions.ContainsKey(current))
            {
                return current;
            }
        }
        while (current.TryGetParent(out current));

        return TileKey.EmptyTile;
    }
}
