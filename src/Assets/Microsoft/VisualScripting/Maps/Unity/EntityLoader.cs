/*
 * Deserializes a spatial data set header from a binary stream and answers position and geometry
 * queries against it through an attached host cache. ReadFrom fills the name, schema, root entity
 * and resource id, and it must run before FetchEntryAsync, which compares the name against two
 * labels. LocatePartAsync finds or loads a lookup table for a part number, assembling it from one
 * or more parts fetched through FetchEntryAsync, then binary-searches it by the position's ticks.
 * FetchEntryAsync resolves a part id, asks the host for a chunk and serves geometry from or into a
 * size-limited cache. Three chunk maps hold geometry, data sections and lookup tables, and
 * EvictPart drops one part's entries from all of them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Provides the ability to make queries for spatial data.
/// </summary>  
internal sealed class EntityLoader : CacheEntry, IEntityCache, IDisposable
{
    private const int MaxGeometryCount = 500;

    /// <summary>Max part number for entity lookup data.</summary>
    /// <remarks>
    /// Total entity lookup part count must be within the range [1, 32]
    /// </remarks>
    private const short MaxPartNumberEntLookUpGeom = 32;

    /// <summary>Tile id of the first entity lookup part.</summary>
    private const int BaseEntityLookupTileId = 134260768;

    public static int CreatedCount;

    /// <summary>
    /// Incremented atomically by FetchEntryAsync whenever it is called with a set mode flag; shared
    /// by all instances.
    /// </summary>
    public static int PrefetchCount;

    /// <summary>The cache to save entity geometry.</summary> 
    private readonly ChunkMap<GridKey<Flag>, EntityGrid> entityGeometryCache;

    /// <summary>The cache to save data sections.</summary> 
    private readonly ChunkMap<long, DataSection> entityRollUpCache;

    /// <summary>The cache to save entity lookup tables.</summary> 
    private readonly ChunkMap<int, EntryList> entityLookUpCache;

    /// <summary>
    /// Assigned by AttachHost; FetchEntryAsync needs it for the owner string, chunk resolution and
    /// grid loading, so a host must be attached before any fetch.
    /// </summary>
    private GridChunkCache host;

    /// <summary>
    /// Wraps the first item read by ReadFrom and is what GetRootEntity returns.
    /// </summary>
    private PlaceDirectory spatialDataSet;

    /// <summary>Indicating whether this instance has been disposed. </summary>
    private bool disposed;

    /// <summary>
    /// Compared ordinally with the two labels in FetchEntryAsync to choose which static part set is
    /// used.
    /// </summary>
    private string name;

    private Guid resourceId;

    /// <summary>
    /// Must be set before ReadFrom, which reads it to decide whether the data block is inflated.
    /// </summary>
    private bool isCompressed;

    private object tag;

    private PiecewiseSeries entityName;

    private Version schemaVersion;

    /// <summary>The size a geometry must exceed to be stored in the data cache.</summary> 
    private readonly int maxGeometryCountToStore = 500;

    /// <summary>
    /// Sentinel stored under keys whose load returned null; GetCachedGrid treats it as a miss by
    /// reference, so such keys are loaded again on the next request.
    /// </summary>
    private readonly EntityGrid emptyGeometry = new EntityGrid(new GridKey<Flag>(TileKey.Invalid, 0, Flag.Unset), null, null, null, null, null);

    private bool isCachingEnabled = true;

    public EntityLoader()
    {
        this.entityGeometryCache = new ChunkMap<GridKey<Flag>, EntityGrid>();
        this.entityRollUpCache = new ChunkMap<long, DataSection>();
        this.entityLookUpCache = new ChunkMap<int, EntryList>();
    }

    public string GetName()
    {
        return this.name;
    }

    private void SetName(string value)
    {
        this.name = value;
    }

    public Guid GetResourceId()
    {
        return this.resourceId;
    }

    private void SetResourceId(Guid value)
    {
        this.resourceId = value;
    }

    /// <summary>
    /// Throws if no entity name has been set yet, because ToString is called on it directly.
    /// </summary>
    public string GetDisplayName()
    {
        return this.GetEntityName().ToString();
    }

    /// <summary>Gets a value indicating whether data is compressed.</summary>
    public bool GetCompressed()
    {
        return this.isCompressed;
    }

    /// <summary>Sets a value indicating whether data is compressed.</summary>
    public void SetCompressed(bool value)
    {
        this.isCompressed = value;
    }

    /// <summary>Deserialize network data and create an ISpatialData object.</summary>
    /// <param name="reader">The input data to read from.</param>
    public void ReadFrom(BinaryReader reader)
    {
        if (reader == null) throw new ArgumentNullException("reader");           

        // The stream must hold, in order: an entity name string, an Int64 length and metadata
        // bytes, an Int32 length and data bytes, a version string, the name string and 16 bytes of
        // resource id.
        this.SetEntityName(new PiecewiseSeries(reader.ReadString()));

        long metaDataLength = reader.ReadInt64();
        byte[] metaData = EntityLoader.ReadBlock(reader, metaDataLength);

        Assembly schemaAssembly = null;
        SchemaModel serializer;

        using (var str = new MemoryStream(metaData))
        {
            serializer = SchemaModel.LoadSchema(str, schemaAssembly);
        }

        int dataLength = reader.ReadInt32();
        var data = EntityLoader.ReadBlock(reader, dataLength);
        // Inflated as raw deflate only when SetCompressed(true) was called earlier; otherwise the
        // block is parsed as is.
        var uncompressed = this.GetCompressed() ? EntityLoader.Decompress(data) : data;

        var set = OntologyItem.Read(new MemoryStream(uncompressed, 0, uncompressed.Length, false, true), serializer);
        // Only the first item of the read set becomes the root entity.
        this.spatialDataSet = new PlaceDirectory(set[0]);

        this.SetSchemaVersion(new Version(reader.ReadString()));
        this.SetName(reader.ReadString());
        // If fewer than 16 bytes remain, ReadBytes returns a shorter array and the Guid
        // constructor throws.
        this.SetResourceId(new Guid(reader.ReadBytes(16)));
    }

    /// <summary>Reads a length-prefixed block, growing the buffer only as data actually arrives.</summary>
    private static byte[] ReadBlock(BinaryReader reader, long length)
    {
        // Lengths outside [0, int.MaxValue] are rejected before any read, since a single byte
        // array cannot hold more.
        if (length < 0 || length > int.MaxValue)
        {
            throw new InvalidDataException(string.Format("Invalid block length {0}", length));
        }

        using (var buffer = new MemoryStream())
        {
            long remaining = length;
            while (remaining > 0)
            {
                // Reads at most 81920 bytes per step; for a length of 200000 the steps are 81920,
                // 81920 and 36160.
                byte[] chunk = reader.ReadBytes((int)Math.Min(remaining, 81920L));
                if (chunk.Length == 0)
                {
                    // An empty chunk means the stream ended, so the returned array can be shorter
                    // than the requested length.
                    break;
                }

                buffer.Write(chunk, 0, chunk.Length);
                remaining -= chunk.Length;
            }

            return buffer.ToArray();
        }
    }

    /// <summary>
    /// Decompress data.
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    internal static byte[] Decompress(byte[] data)
    {
        // DeflateStream expects raw deflate data without a zlib or gzip header.
        using (var compressedStream = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress))
        {
            using (var outputStream = new MemoryStream())
            {
                compressedStream.CopyTo(outputStream);
                return outputStream.ToArray();
            }
        }
    }

    /// <summary>Deserialize network data and create an ISpatialData object.</summary>
    /// <param name="reader">Input data to read.</param>
    public void ReadExtension(BinaryReader reader)
    {
    }

    /// <summary>Deserialize a range of network data and append to an existing ISpatialData object.</summary>
    /// <param name="reader">Input data to read.</param>
    /// <param name="length">Amount of data to read and append.</param>
    public void ReadSized(BinaryReader reader, long length)
    {
    }

    public void AttachHost(CacheBase cacheHost)
    {
        // Throws InvalidCastException if the host is not a GridChunkCache.
        this.host = (GridChunkCache)(object)cacheHost;
    }

    public void RegisterWithHost()
    {
        if (this.host != null)
        {
            // Does nothing when no host has been attached.
            this.host.Release(this);
        }
    }

    /// <summary>Serialized metadata.</summary>
    public object GetTag()
    {
        return this.tag;
    }

    public void SetTag(object value)
    {
        this.tag = value;
    }

    public PiecewiseSeries GetEntityName()
    {
        return this.entityName;
    }

    public void SetEntityName(PiecewiseSeries value)
    {
        this.entityName = value;
    }

    /// <summary>Gets the data set version.</summary>
    public Version GetSchemaVersion()
    {
        return this.schemaVersion;
    }

    private void SetSchemaVersion(Version value)
    {
        this.schemaVersion = value;
    }

    /// <summary>Gets the stored data.</summary>
    public object GetRootEntity()
    {
        return this.spatialDataSet;
    }

    /// <summary>Query for spatial entities containing the input position.</summary>
    public async Task<Tuple<bool, TileKey, int, int>> LocateAsync(Stamp position)
    {
        // Passing part 0 lets LocatePartAsync pick the highest cached lookup part; the start part
        // it reports is dropped here.
        var result = await this.LocatePartAsync(position, 0).ConfigureAwait(false);
        return new Tuple<bool, TileKey, int, int>(result.Item1, result.Item2, result.Item3, result.Item4);
    }

    /// <summary>Query for spatial entities containing the input position.</summary>
    public async Task<Tuple<bool, TileKey, int, int, int>> LocatePartAsync(Stamp position, int tlnLeaf)
    {
        var entOrdinal = 0;
        var ent = TileKey.Invalid;

        // A part of 0 means the highest part whose lookup table is already cached; with an empty
        // cache it stays 0.
        if (tlnLeaf == 0)
        {
            int[] descendingKeyList = this.entityLookUpCache.GetKeys();
            if (descendingKeyList.Length != 0)
            {
                tlnLeaf = descendingKeyList.Max();
            }
        }

        // Returned as the fifth item so callers learn which part the lookup table came from.
        var metadataStartPart = tlnLeaf;

        // find the part of entity lookUp geometry table containing position
        EntryList entLookupGeometryForTile;
        if (!this.entityLookUpCache.TryGetValue(tlnLeaf, out entLookupGeometryForTile) || entLookupGeometryForTile == null)
        {
            // A failed load yields a not-found result rather than an exception.
            bool metaDataAvailable = await this.LoadPartAsync(this.entityLookUpCache, tlnLeaf).ConfigureAwait(false);

            if (!metaDataAvailable || !this.entityLookUpCache.TryGetValue(tlnLeaf, out entLookupGeometryForTile) || entLookupGeometryForTile == null)
            {
                return new Tuple<bool, TileKey, int, int, int>(false, ent, 0, entOrdinal, metadataStartPart);
            }
        }

        // binary search for the record that contains the input position
        var key = new IndexEntry(position.Ticks(), 0, 0);

        // BinarySearch needs the entries in the order EntryComparer defines; only an exact match
        // gives a non-negative index.
        int locInEntityLookUpGeom = entLookupGeometryForTile.GetEntries().BinarySearch(key, new EntryComparer());

        if (locInEntityLookUpGeom < 0)
        {
            return new Tuple<bool, TileKey, int, int, int>(false, ent, 0, entOrdinal, metadataStartPart);
        }

        IndexEntry record = entLookupGeometryForTile.GetEntries()[locInEntityLookUpGeom];
        // The record's length field becomes the tile key and its index the ordinal; the third
        // result item is always 0.
        ent = new TileKey(record.GetLength());
        entOrdinal = record.GetIndex();

        return new Tuple<bool, TileKey, int, int, int>(true, ent, 0, entOrdinal, metadataStartPart);
    }

    /// <summary>Requests all parts of the entity lookup table and stores them in the given map.</summary>
    private async Task<bool> LoadPartAsync(ChunkMap<int, EntryList> map, int metadataPart)
    {
        var tmpEntityLookup = new List<IndexEntry>();
        var mode = Flag.Unset;
        // Starts at 1 so the first part is fetched, then is replaced by the total count stored in
        // each part's header.
        short maxPartCount = 1;

        for (int key = 0; key < maxPartCount; key++)
        {
            // Part k lives at tile BaseEntityLookupTileId + k; if the first header says 3 parts,
            // tiles Base, Base+1 and Base+2 are fetched.
            var tileKey = new TileKey(BaseEntityLookupTileId + key);
            EntityGrid grid = await this.FetchEntryAsync(tileKey, mode, null, metadataPart).ConfigureAwait(false);
            if (grid == null)
            {
                // Any missing part or trailer aborts the load, so partially read records are never
                // cached.
                return false;
            }

            byte[] entityLookUpBinaryTable = grid.Trailer;
            if (entityLookUpBinaryTable == null)
            {
                return false;
            }

            using (var streamReaderPartData = new BinaryReader(new MemoryStream(entityLookUpBinaryTable)))
            {
                // Header layout is Int16 part number, Int16 total part count, Int32 record count,
                // followed by 16-byte records of Int64, Int32 and Int32.
                int partData = streamReaderPartData.ReadInt16();
                maxPartCount = streamReaderPartData.ReadInt16();
                int numEntLookUpRecords = streamReaderPartData.ReadInt32();

                if (partData != key)
                {
                    throw new InvalidDataException(string.Format("Entity lookup parts are out of order. Expected part number {0} but instead got {1}", key, partData));
                }

                if (maxPartCount < 1 || maxPartCount > MaxPartNumberEntLookUpGeom)
                {
                    throw new InvalidDataException(string.Format("Invalid value of {0} for totalEntityLookupPartCount", maxPartCount));
                }

                for (int i = 0; i < numEntLookUpRecords; i++)
                {
                    long rowAndCol = streamReaderPartData.ReadInt64();
                    int ord = streamReaderPartData.ReadInt32();
                    int pn = streamReaderPartData.ReadInt32();
                    tmpEntityLookup.Add(new IndexEntry(rowAndCol, ord, pn));
                }
            }
        }

        var entLookUpTable = new EntryList(tmpEntityLookup);
        // The assembled table is cached under the requested part number together with its byte
        // size.
        map.AddNewEntryWithSize(metadataPart, entLookUpTable, entLookUpTable.GetByteSize(), false);

        return true;
    }

    /// <summary>Requests an entity's geometry, from the cache if possible.</summary>
    public async Task<EntityGrid> FetchEntryAsync(TileKey entityId, Flag mode, PerfCounters metrics, int partId)
    {
        try
        {
            if (metrics != null)
            {
                metrics.DecodeCount++;
                // The finally block stops this watch on every exit path, including exceptions.
                metrics.ReadWatch.Start();
            }

            if (mode.Value)
            {
                Interlocked.Increment(ref PrefetchCount);
            }

            // A non-zero part id is remembered in the static set for the matching label, so later
            // calls with part 0 can reuse it.
            if (partId != 0)
            {
                if (this.GetName().Equals(LabelSet.FirstLabel(), StringComparison.Ordinal))
                {
                    lock (metadataPartsFromVDBG) { metadataPartsFromVDBG.Add(partId); }
                }
                else if (this.GetName().Equals(LabelSet.SecondLabel(), StringComparison.Ordinal))
                {
                    lock (metadataPartsFromMOOD) { metadataPartsFromMOOD.Add(partId); }
                }
            }

            // Part 0 becomes the largest part id recorded for this instance's label, if any has
            // been recorded.
            if (partId == 0 && this.GetName().Equals(LabelSet.FirstLabel(), StringComparison.Ordinal) && metadataPartsFromVDBG.Count != 0)
            {
                lock (metadataPartsFromVDBG) { partId = metadataPartsFromVDBG.Max(); }
            }
            else if (partId == 0 && this.GetName().Equals(LabelSet.SecondLabel(), StringComparison.Ordinal) && metadataPartsFromMOOD.Count != 0)
            {
                lock (metadataPartsFromMOOD) { partId = metadataPartsFromMOOD.Max(); }
            }

            if (partId == 0)
            {
                // Failing that, a non-blank host owner string is parsed as the part id with
                // invariant culture; a non-numeric owner makes int.Parse throw.
                partId = string.IsNullOrWhiteSpace(this.host.GetOwner())
                    ? partId
                    : int.Parse(this.host.GetOwner(), CultureInfo.InvariantCulture);
            }

            ItemKey itemKey = await this.host.FetchChunkAsync(entityId, partId, default(CancellationToken)).ConfigureAwait(false);
            // An invalid tile key from the host means the chunk could not be resolved, and the
            // fetch returns null.
            if (itemKey.GetKey() == TileKey.Invalid)
            {
                return null;
            }

            var gridKey = new GridKey<Flag>(entityId, itemKey.GetIndex(), mode);
            EntityGrid cached = this.GetCachedGrid(gridKey);
            if (cached != null)
            {
                return cached;
            }

            // An unset-mode request also accepts a grid cached under the set flag for the same
            // entity and index.
            if (!mode.Value)
            {
                var setKey = new GridKey<Flag>(entityId, itemKey.GetIndex(), Flag.Set);
                cached = this.GetCachedGrid(setKey);
                if (cached != null)
                {
                    return cached;
                }
            }

            if (metrics != null)
            {
                metrics.ParseCount++;
            }

            EntityGrid ent = await this.host.LoadEntityGridAsync(itemKey.GetIndex(), itemKey.GetKey(), gridKey, entityId, metrics, this.entityRollUpCache).ConfigureAwait(false);
            if (ent == null)
            {
                // Caches the empty sentinel with size 0 so the miss is recorded without consuming
                // cache space.
                this.entityGeometryCache.AddNewEntryWithSize(gridKey, this.emptyGeometry, 0L, false);
                return null;
            }

            // Only grids larger than 500 are cached, and the grid's own key is used, which may
            // differ from the requested key.
            if (this.IsCachingEnabled() && ent.Size > this.maxGeometryCountToStore && !this.entityGeometryCache.ContainsKey(ent.GridKey))
            {
                this.entityGeometryCache.AddNewEntryWithSize(ent.GridKey, ent, ent.Size, false);
            }

            if (mode.Value)
            {
                var unsetKey = new GridKey<Flag>(entityId, itemKey.GetIndex(), Flag.Unset);
                // Once a set-mode grid is loaded, any unset-mode entry for the same entity and
                // index is dropped.
                this.entityGeometryCache.Remove(unsetKey);
            }

            return ent;
        }
        finally
        {
            if (metrics != null)
            {
                metrics.ReadWatch.Stop();
            }
        }
    }

    public void Prefetch(IEnumerable<TileKey> entityIds, Flag mode, PerfCounters metrics, int partId)
    {
    }

    public bool HasPendingChanges()
    {
        return false;
    }

    public bool ShouldCache(TileKey entityId)
    {
        return true;
    }

    public void ClearCaches()
    {
        // The static part-id sets are not cleared here.
        this.entityGeometryCache.Clear();
        this.entityRollUpCache.Clear();
        this.entityLookUpCache.Clear();
    }

    /// <summary>
    /// Removes every cached geometry, data section and lookup table belonging to the given part.
    /// </summary>
    internal void EvictPart(int part)
    {
        this.EvictGeometry(part);
        this.EvictSections(part);
        this.EvictLookup(part);
    }

    private void EvictGeometry(int part)
    {
        var keysToRemove = new List<GridKey<Flag>>();
        foreach (GridKey<Flag> key in this.entityGeometryCache.GetKeys())
        {
            if (key.Generation == part)
            {
                keysToRemove.Add(key);
            }
        }

        foreach (GridKey<Flag> key in keysToRemove)
        {
            this.entityGeometryCache.Remove(key);
        }
    }

    private void EvictSections(int part)
    {
        var keysToRemove = new List<long>();
        foreach (long key in this.entityRollUpCache.GetKeys())
        {
            // Section keys carry the part in their upper 32 bits; key (3L << 32) | 7 shifts down
            // to 3 and is evicted for part 3.
            if (key >> 32 == part)
            {
                keysToRemove.Add(key);
            }
        }

        foreach (long key in keysToRemove)
        {
            this.entityRollUpCache.Remove(key);
        }
    }

    private void EvictLookup(int part)
    {
        // Lookup tables are keyed directly by part number.
        this.entityLookUpCache.Remove(part);
    }

    private EntityGrid GetCachedGrid(GridKey<Flag> key)
    {
        EntityGrid grid;
        if (!this.entityGeometryCache.TryGetValue(key, out grid) || ReferenceEquals(grid, this.emptyGeometry))
        {
            return null;
        }

        return grid;
    }

    /// <summary>Release unmanaged resources.</summary>
    public void Dispose()
    {
        // The flag makes repeated calls dispose the maps only once; the static part sets survive
        // disposal.
        if (!this.disposed)
        {
            this.entityRollUpCache.Dispose();
            this.entityLookUpCache.Dispose();
            this.entityGeometryCache.Dispose();
            this.disposed = true;
        }
    }

    /// <summary>Gets a value indicating whether fetched geometry should be cached.</summary>
    public bool IsCachingEnabled()
    {
        return this.isCachingEnabled;
    }

    /// <summary>Sets a value indicating whether fetched geometry should be cached.</summary>
    public void SetCachingEnabled(bool value)
    {
        this.isCachingEnabled = value;
    }

    /// <summary>
    /// Static and shared across all instances, so part ids recorded by one loader affect every
    /// loader with the same name; each set is locked on itself.
    /// </summary>
    private static readonly HashSet<int> metadataPartsFromVDBG = new HashSet<int>();
    private static readonly HashSet<int> metadataPartsFromMOOD = new HashSet<int>();
}
