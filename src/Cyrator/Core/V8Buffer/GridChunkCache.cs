/*
 * Abstract base for a cache that holds packed grid chunks and rebuilds the entity grid for one
 * requested tile. FromFullChunk turns a full chunk into a DataSection, which pairs a list of
 * header entries with one shared data array. BuildChunk walks those entries while keeping a
 * running byte offset into the data. For the matching tile it sizes an output buffer with
 * ReadChunkLength, decodes into it with ReadChunkData, and parses the records. TryGetSegment
 * raises a reference count that Release lowers, and the faulted and released handler lists are
 * changed with lock-free compare-and-swap loops.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

internal abstract class GridChunkCache : CacheBase, IDisposable
{
    public const int MaxChunkSize = 50000000;
    /// <summary>
    /// Static, so every cache instance rents from and returns to this one pool.
    /// </summary>
    private static readonly ArrayPool<byte> bufferPool = new ArrayPool<byte>(2097152L);
    private static readonly SchemaModel emptySchema = BinaryExtensions.GetSchema();
    /// <summary>
    /// Upper bound checked in DecompressV8WithHeader; a declared decoded size above it throws
    /// instead of decoding.
    /// </summary>
    public static readonly int MaxDecodedSize = 50000000;
    /// <summary>
    /// Every LZMA-headed chunk is decoded with these fixed properties; none are read from the chunk
    /// itself.
    /// </summary>
    public static readonly byte[] defaultProperties = new byte[] { 93, 0, 0, 2, 0 };
    protected abstract Task PrepareAsync(CancellationToken p0 = default);
    public abstract Task<ItemKey> FetchChunkAsync(TileKey p0, int p1, CancellationToken p2 = default);
    public abstract Task<EntityGrid> LoadEntityGridAsync(int p0, TileKey p1, GridKey<Flag> p2, TileKey p3, PerfCounters p4, ChunkMap<long, DataSection> p5);
    private bool _disposed;
    private string _cacheName;
    /// <summary>
    /// Raised by each successful TryGetSegment and lowered by Release, always through Interlocked.
    /// </summary>
    protected int referenceCount;
    private Dictionary<string, CacheEntry> _segments;
    private Dictionary<int, SchemaModel> _schemas;
    private PlaceDirectory _encoding;
    /// <summary>
    /// Chooses whether BuildChunk and ReadChunkData rent their buffers from bufferPool or allocate
    /// new arrays.
    /// </summary>
    private bool _usePool;
    private readonly int _formatVersion = 1;
    private Action<Exception> _faulted;
    private EventHandler _released;
    private string _description;
    private string _revision;
    private string _owner;
    private Dictionary<string, byte[]> _attachments;

    protected GridChunkCache()
    {
    }

    protected string GetCacheName()
    {
        return _cacheName;
    }
    protected void SetCacheName(string value)
    {
        _cacheName = value;
    }
    protected Dictionary<string, CacheEntry> GetSegments()
    {
        return _segments;
    }
    protected void SetSegments(Dictionary<string, CacheEntry> value)
    {
        _segments = value;
    }
    protected Dictionary<int, SchemaModel> GetSchemas()
    {
        return _schemas;
    }
    protected void SetSchemas(Dictionary<int, SchemaModel> value)
    {
        _schemas = value;
    }
    protected PlaceDirectory GetEncoding()
    {
        return _encoding;
    }
    protected void SetEncoding(PlaceDirectory value)
    {
        _encoding = value;
    }
    protected bool GetUsePool()
    {
        return _usePool;
    }
    protected void SetUsePool(bool value)
    {
        _usePool = value;
    }
    protected static ArrayPool<byte> BufferPool()
    {
        return bufferPool;
    }
    protected int FormatVersion()
    {
        return _formatVersion;
    }
    protected static SchemaModel EmptySchema()
    {
        return emptySchema;
    }
    /// <summary>
    /// Returns the grid built from the first header entry whose GridId equals
    /// gridKey.Grid.QuadTileId, or null if none matches. ParseWatch is stopped in the outer
    /// finally, so it stops even when parsing throws.
    /// </summary>
    protected EntityGrid BuildChunk(DataSection cachedChunk, int gridLevel, GridKey<Flag> gridKey, PerfCounters counters, ChunkOptions options)
    {
        if (cachedChunk == null)
        {
            throw new ArgumentNullException("cachedChunk");
        }
        if (gridKey == null)
        {
            throw new ArgumentNullException("gridKey");
        }
        if (counters != null)
        {
            counters.ParseWatch.Start();
        }
        // The offset starts at GetCount() and moves by entry sizes as entries are skipped, so it
        // always points into cachedChunk.GetData().
        int offset = cachedChunk.GetCount();
        int chunkSize = 0;
        IList<FeatureRecord> features;
        IList<EntityRecord> entities;
        IList<BlobEntry> blobs = null;
        try
        {
            foreach (FullChunkHeaderList item in cachedChunk.GetEntries())
            {
                TileKey grid;
                // A negative size must equal the previous entry's size in magnitude: after 120, a
                // size of -120 passes but -80 throws. A first entry with a negative size throws,
                // because chunkSize is still 0.
                if (item.Size() < 0 && Math.Abs(chunkSize) != Math.Abs(item.Size()))
                {
                    string format = "Grid ID {0} has a size of {1} which does not match the previous size of {2}";
                    grid = gridKey.Grid;
                    throw new InvalidDataException(string.Format(format, grid.QuadTileId, item.Size(), chunkSize));
                }
                chunkSize = item.Size();
                int gridId = item.GridId();
                grid = gridKey.Grid;
                if (!gridId.Equals(grid.QuadTileId))
                {
                    // A skipped entry advances the offset only when its size is positive, so a
                    // negative-sized entry takes no space of its own.
                    if (chunkSize > 0)
                    {
                        offset += chunkSize;
                    }
                    continue;
                }
                // A matching negative entry reuses the bytes just before the offset. With offset
                // 500 and size -120, it reads 120 bytes starting at 380.
                if (chunkSize < 0)
                {
                    chunkSize = -chunkSize;
                    offset -= chunkSize;
                }
                TileKey tile = new TileKey(item.GridId());
                features = null;
                entities = null;
                byte[] rawData = null;
                SchemaModel schema;
                // The entry's schema id must already be registered through SetSchemas; an unknown
                // id makes the whole chunk invalid.
                if (!GetSchemas().TryGetValue((int)item.SchemaId(), out schema))
                {
                    throw new InvalidDataException($"Unexpected schema in grid: {item.SchemaId()}");
                }
                // Only one ReadChunkLength call runs, depending on the branch, and the buffer must
                // be large enough for ReadChunkData to decode into.
                byte[] buffer = (GetUsePool() ? BufferPool().RentArray(ReadChunkLength(cachedChunk.GetData(), offset, chunkSize, options), false) : new byte[ReadChunkLength(cachedChunk.GetData(), offset, chunkSize, options)]);
                byte[] decoded = null;
                try
                {
                    // The stream covers only this entry's slice, so ReadChunkData reads its header
                    // byte first and gets position 0 relative to the slice.
                    using (MemoryStream data = new MemoryStream(cachedChunk.GetData(), offset, chunkSize, writable: false, publiclyVisible: true))
                    {
                        decoded = ReadChunkData(data, 0, buffer, options);
                    }
                    // A later record of the Features, Entities or RawData kind replaces an earlier
                    // one of the same kind.
                    Record[] records = RecordTable.Parse(decoded, 0).GetRecords();
                    for (int i = 0; i < records.Length; i++)
                    {
                        Record record = records[i];
                        switch (record.GetFieldType())
                        {
                        case BlockKind.Features:
                            features = FeatureRecord.FromBytes(record.GetPayload(), record.GetPayloadOffset(), record.GetPayloadLength(), schema);
                            break;
                        case BlockKind.Entities:
                            // Entities are parsed only when the grid key's options ask for them;
                            // otherwise the grid gets null entities.
                            if (gridKey.Options.Value)
                            {
                                entities = EntityRecord.FromBytes(record.GetPayload(), record.GetPayloadOffset(), record.GetPayloadLength(), schema);
                            }
                            break;
                        case BlockKind.RawData:
                            // The raw payload is copied into an array of exactly its length before
                            // the finally block hands the decode buffer back to the pool.
                            rawData = new byte[record.GetPayloadLength()];
                            Buffer.BlockCopy(record.GetPayload(), record.GetPayloadOffset(), rawData, 0, rawData.Length);
                            break;
                        case BlockKind.Blobs:
                        {
                            // Only one Blobs record is allowed; a second one in the table throws.
                            if (blobs != null)
                            {
                                throw new InvalidOperationException();
                            }
                            blobs = new List<BlobEntry>();
                            byte[] blobBytes = new byte[record.GetPayloadLength()];
                            Buffer.BlockCopy(record.GetPayload(), record.GetPayloadOffset(), blobBytes, 0, blobBytes.Length);
                            using (MemoryStream input = new MemoryStream(blobBytes))
                            {
                                using (BinaryReader binaryReader = new BinaryReader(input))
                                {
                                    // The blob payload is an Int32 count followed by that many
                                    // (Int64 position, Int32 length, bytes) triples. A count of 2
                                    // therefore needs at least 4 + 2×12 bytes plus the payloads.
                                    int blobCount = binaryReader.ReadInt32();
                                    for (int j = 0; j < blobCount; j++)
                                    {
                                        long position = binaryReader.ReadInt64();
                                        int count = binaryReader.ReadInt32();
                                        byte[] payload = binaryReader.ReadBytes(count);
                                        blobs.Add(new BlobEntry(position, payload));
                                    }
                                }
                            }
                            break;
                        }
                        }
                    }
                }
                finally
                {
                    // The buffer goes back to the pool only when it was rented and decoding
                    // produced a result.
                    if (GetUsePool() && decoded != null)
                    {
                        BufferPool().ReturnArrayWithSize(buffer, decoded);
                    }
                }
                // The returned key takes its tile from the entry, its level from the caller and
                // its options from gridKey.
                return new EntityGrid(new GridKey<Flag>(tile, gridLevel, gridKey.Options), GetEncoding(), features, entities, rawData, blobs);
            }
        }
        finally
        {
            if (counters != null)
            {
                counters.ParseWatch.Stop();
            }
        }
        // Reached when the section has no entries or none matches the requested tile.
        return null;
    }
    /// <summary>
    /// The header bytes are decoded and parsed with the empty schema into the entry list, while the
    /// data bytes are kept as they are. BuildChunk later walks this pair.
    /// </summary>
    protected static DataSection FromFullChunk(FullChunkDataPart fullChunk, ChunkOptions options)
    {
        if (fullChunk == null)
        {
            throw new ArgumentNullException("fullChunk");
        }
        byte[] data = PayloadDecoder.Decode(fullChunk.HeaderBytes(), options);
        IList<FullChunkHeaderList> list = FullChunkHeaderList.FromBytes(data, 0, data.Length, EmptySchema());
        return new DataSection(fullChunk.DataBytes(), list);
    }
    /// <summary>
    /// The entry argument is not used; only the shared count changes. The released event fires on
    /// every call that leaves the count at zero or below, so extra releases fire it again.
    /// </summary>
    public void Release(CacheEntry entry)
    {
        if (Interlocked.Decrement(ref referenceCount) <= 0)
        {
            _released?.Invoke(this, new EventArgs());
        }
    }
    /// <summary>
    /// Predicts the decoded size from the format byte at position. A byte with the high bit set
    /// starts a varint holding the size. Byte 2 means stored bytes (partial length minus one, so
    /// 121 gives 120). Byte 4 asks DecodeStream, and byte 3 gives four times the partial length.
    /// </summary>
    protected static int ReadChunkLength(byte[] data, int position, int partialDataLength, ChunkOptions options)
    {
        if (data == null)
        {
            throw new ArgumentNullException("data");
        }
        byte header = data[position];
        // The high bit is tested first, so 2, 3 and 4 are only matched when that bit is clear.
        if ((header & 0x80) != 0)
        {
            // The varint is read from position itself, so the format byte is also the varint's
            // first byte.
            VarIntDecoder.ReadVarInt(data, position, out var decodedSize);
            return (int)decodedSize;
        }
        if (header == 2)
        {
            return partialDataLength - 1;
        }
        if (header == 4)
        {
            return (int)DecodeStream.GetDecompressedSize(new ArraySegment<byte>(data, position + 1, data.Length - (position + 1)), options);
        }
        if (header == 3)
        {
            return partialDataLength * 4;
        }
        // Any other format byte throws, and its value is formatted into the message.
        throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, StringDecoder.Decode(new byte[] { 1, 82, 71, 57, 117, 100, 67, 66, 114, 98, 109, 57, 51, 73, 71, 104, 118, 100, 121, 66, 48, 98, 121, 66, 107, 90, 87, 78, 118, 98, 88, 66, 121, 90, 88, 78, 122, 97, 87, 57, 117, 73, 71, 69, 103, 89, 110, 108, 48, 90, 83, 66, 104, 99, 110, 74, 104, 101, 83, 66, 51, 97, 88, 82, 111, 73, 71, 69, 103, 97, 71, 86, 104, 90, 71, 86, 121, 73, 71, 74, 53, 100, 71, 85, 103, 100, 109, 70, 115, 100, 87, 85, 103, 98, 50, 89, 103, 101, 122, 66, 57 }), header));
    }
    /// <summary>
    /// Decodes one chunk into the caller's buffer and returns that same buffer. The buffer must
    /// hold the size ReadChunkLength reported for this chunk.
    /// </summary>
    protected byte[] ReadChunkData(Stream data, int position, byte[] buffer, ChunkOptions options)
    {
        if (data == null)
        {
            throw new ArgumentNullException("data");
        }
        byte header = (byte)data.ReadByte();
        // The stream length includes the format byte, so the payload is length - 1 bytes.
        int length = (int)data.Length;
        if ((header & 0x80) != 0 || header == 4)
        {
            byte[] source = null;
            bool rented = false;
            int offset = 0;
            // The stream is rewound because the LZMA path needs the varint from its first byte,
            // and the DecodeStream path skips that byte with offset + 1.
            data.Position = 0L;
            // MemoryStream.ToArray copies only the stream's visible slice. Other streams are read
            // into a rented or newly allocated array.
            if (data is MemoryStream memoryStream)
            {
                source = memoryStream.ToArray();
                offset = position;
            }
            else
            {
                if (GetUsePool())
                {
                    source = BufferPool().RentArray(length, false);
                    rented = true;
                }
                else
                {
                    source = new byte[length];
                }
                data.Read(source, 0, length);
            }
            try
            {
                // The header is tested again to choose between the varint-plus-LZMA form and the
                // DecodeStream form (byte 4).
                if ((header & 0x80) != 0)
                {
                    DecompressV8WithHeader(source, offset, length, buffer);
                }
                else
                {
                    using TimingScope scope = TelemetryHub.StartScope(StringDecoder.Decode(new byte[] { 1, 85, 108, 90, 71, 76, 86, 112, 122, 100, 71, 82, 69, 90, 87, 78, 118, 98, 88, 66, 121, 90, 88, 78, 122 }));
                    using DecodeStream decoder = new DecodeStream(new DecoderOptions(options));
                    decoder.DecodeTo(new ArraySegment<byte>(source, offset + 1, source.Length - (offset + 1)), new ArraySegment<byte>(buffer), true);
                }
                return buffer;
            }
            finally
            {
                // Only an array rented above goes back to the pool; ToArray copies and new arrays
                // are left to the garbage collector.
                if (rented)
                {
                    BufferPool().Return(source);
                }
            }
        }
        // ReadByte has already moved past the format byte, so the stored bytes are copied
        // directly: a 121-byte stream yields 120 bytes.
        if (header == 2)
        {
            data.Read(buffer, 0, length - 1);
            return buffer;
        }
        throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, StringDecoder.Decode(new byte[] { 1, 82, 71, 57, 117, 100, 67, 66, 114, 98, 109, 57, 51, 73, 71, 104, 118, 100, 121, 66, 48, 98, 121, 66, 107, 90, 87, 78, 118, 98, 88, 66, 121, 90, 88, 78, 122, 97, 87, 57, 117, 73, 71, 69, 103, 89, 110, 108, 48, 90, 83, 66, 104, 99, 110, 74, 104, 101, 83, 66, 51, 97, 88, 82, 111, 73, 71, 69, 103, 97, 71, 86, 104, 90, 71, 86, 121, 73, 71, 74, 53, 100, 71, 85, 103, 100, 109, 70, 115, 100, 87, 85, 103, 98, 50, 89, 103, 101, 122, 66, 57 }), header));
    }
    /// <summary>
    /// Reads the varint decoded size, skips its bytes and LZMA-decodes the rest into buffer. A
    /// 2-byte varint with a partial length of 500 leaves 498 compressed bytes. A size of zero
    /// returns at once and leaves buffer untouched.
    /// </summary>
    private static void DecompressV8WithHeader(byte[] data, int position, int partialDataLength, byte[] buffer)
    {
        int headerLength = VarIntDecoder.ReadVarInt(data, position, out var decodedSize);
        position += headerLength;
        partialDataLength -= headerLength;
        if (decodedSize == 0)
        {
            return;
        }
        if (decodedSize > MaxDecodedSize)
        {
            throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture, StringDecoder.Decode(new byte[] { 1, 86, 72, 74, 53, 97, 87, 53, 110, 73, 72, 82, 118, 73, 71, 82, 108, 89, 50, 57, 116, 99, 72, 74, 108, 99, 51, 77, 103, 101, 122, 66, 57, 73, 71, 74, 53, 100, 71, 86, 122, 73, 72, 100, 111, 97, 87, 78, 111, 73, 71, 108, 122, 73, 71, 104, 112, 90, 50, 104, 108, 99, 105, 66, 48, 97, 71, 70, 117, 73, 69, 49, 104, 101, 70, 78, 108, 100, 109, 86, 117, 87, 109, 108, 119, 82, 71, 86, 106, 98, 50, 49, 119, 99, 109, 86, 122, 99, 50, 108, 118, 98, 108, 78, 112, 101, 109, 85, 103, 98, 50, 89, 103, 101, 122, 70, 57 }), decodedSize, MaxDecodedSize));
        }
        // A MemoryStream over an existing array cannot grow, so buffer must hold decodedSize bytes
        // or the write fails.
        using (MemoryStream output = new MemoryStream(buffer))
        {
            byte[] compressed = new byte[partialDataLength];
            Array.Copy(data, position, compressed, 0, partialDataLength);
            using (MemoryStream input = new MemoryStream(compressed))
            {
                LzmaDecoder lzma = new LzmaDecoder();
                lzma.SetDecoderProperties(defaultProperties);
                lzma.Code(input, output, compressed.Length, decodedSize, null);
            }
        }
    }
    /// <summary>
    /// Compare-and-swap loop: the combined delegate is stored only if the field still holds the
    /// value it was built from; otherwise it retries with the new value. The other three handler
    /// methods follow the same pattern.
    /// </summary>
    public void AddFaulted(Action<Exception> handler)
    {
        Action<Exception> current = _faulted;
        Action<Exception> expected;
        do
        {
            expected = current;
            Action<Exception> combined = (Action<Exception>)Delegate.Combine(expected, handler);
            current = Interlocked.CompareExchange(ref _faulted, combined, expected);
        }
        while (current != expected);
    }
    public void RemoveFaulted(Action<Exception> handler)
    {
        Action<Exception> current = _faulted;
        Action<Exception> expected;
        do
        {
            expected = current;
            Action<Exception> remaining = (Action<Exception>)Delegate.Remove(expected, handler);
            current = Interlocked.CompareExchange(ref _faulted, remaining, expected);
        }
        while (current != expected);
    }
    public void AddReleased(EventHandler handler)
    {
        EventHandler current = _released;
        EventHandler expected;
        do
        {
            expected = current;
            EventHandler combined = (EventHandler)Delegate.Combine(expected, handler);
            current = Interlocked.CompareExchange(ref _released, combined, expected);
        }
        while (current != expected);
    }
    public void RemoveReleased(EventHandler handler)
    {
        EventHandler current = _released;
        EventHandler expected;
        do
        {
            expected = current;
            EventHandler remaining = (EventHandler)Delegate.Remove(expected, handler);
            current = Interlocked.CompareExchange(ref _released, remaining, expected);
        }
        while (current != expected);
    }
    public string GetDescription()
    {
        return _description;
    }
    protected void SetDescription(string value)
    {
        _description = value;
    }
    public virtual string GetRevision()
    {
        return _revision;
    }
    protected virtual void SetRevision(string value)
    {
        _revision = value;
    }
    public string GetOwner()
    {
        return _owner;
    }
    protected void SetOwner(string value)
    {
        _owner = value;
    }
    /// <summary>
    /// Always reports V8, whatever data the instance holds.
    /// </summary>
    public ChunkFormat Format()
    {
        return ChunkFormat.V8;
    }
    public Dictionary<string, byte[]> GetAttachments()
    {
        return _attachments;
    }
    protected void SetAttachments(Dictionary<string, byte[]> value)
    {
        _attachments = value;
    }
    /// <summary>
    /// Copies the current keys into a new array, so later changes to the segments do not affect the
    /// result.
    /// </summary>
    public string[] GetSegmentNames()
    {
        string[] names = new string[GetSegments().Count];
        GetSegments().Keys.CopyTo(names, 0);
        return names;
    }
    /// <summary>
    /// A hit raises referenceCount and should be matched by one Release; a miss returns the default
    /// and leaves the count unchanged.
    /// </summary>
    public CacheEntry TryGetSegment(string key)
    {
        CacheEntry value;
        if (GetSegments().TryGetValue(key, out value))
        {
            Interlocked.Increment(ref referenceCount);
        }
        return value;
    }
    public virtual void Refresh()
    {
    }
    public void Dispose()
    {
        Dispose2(true);
        GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Disposes every segment value that implements IDisposable, at most once. A call with
    /// disposing false does nothing and leaves _disposed unset.
    /// </summary>
    protected virtual void Dispose2(bool disposing)
    {
        if (!_disposed && disposing)
        {
            if (GetSegments() != null)
            {
                foreach (KeyValuePair<string, CacheEntry> item in GetSegments())
                {
                    if (item.Value is IDisposable disposable)
                    {
                        disposable.Dispose();
                    }
                }
            }
            _disposed = true;
        }
    }
}
