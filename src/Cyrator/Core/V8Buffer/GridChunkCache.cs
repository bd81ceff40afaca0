using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

internal abstract class GridChunkCache : CacheBase, IDisposable
{
    public const int MaxChunkSize = 50000000;
    private static readonly ArrayPool<byte> bufferPool = new ArrayPool<byte>(2097152L);
    private static readonly SchemaModel emptySchema = BinaryExtensions.GetSchema();
    public static readonly int MaxDecodedSize = 50000000;
    public static readonly byte[] defaultProperties = new byte[] { 93, 0, 0, 2, 0 };
    protected abstract Task PrepareAsync(CancellationToken p0 = default);
    public abstract Task<ItemKey> FetchChunkAsync(TileKey p0, int p1, CancellationToken p2 = default);
    public abstract Task<EntityGrid> LoadEntityGridAsync(int p0, TileKey p1, GridKey<Flag> p2, TileKey p3, PerfCounters p4, ChunkMap<long, DataSection> p5);
    private bool _disposed;
    private string _cacheName;
    protected int referenceCount;
    private Dictionary<string, CacheEntry> _segments;
    private Dictionary<int, SchemaModel> _schemas;
    private PlaceDirectory _encoding;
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
    protected EntityGrid BuildChunk(DataSection cachedChunk, int gridLevel, GridKey<Flag> gridKey, PerfCounters counters, ChunkOptions n)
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
        int num = cachedChunk.GetCount();
        int num2 = 0;
        IList<FeatureRecord> features;
        IList<EntityRecord> entities;
        IList<BlobEntry> blobs = null;
        try
        {
            foreach (FullChunkHeaderList item in cachedChunk.GetEntries())
            {
                TileKey grid;
                if (item.Size() < 0 && Math.Abs(num2) != Math.Abs(item.Size()))
                {
                    string mgv = "Grid ID {0} has a size of {1} which does not match the previous size of {2}";
                    grid = gridKey.Grid;
                    throw new InvalidDataException(string.Format(mgv, grid.QuadTileId, item.Size(), num2));
                }
                num2 = item.Size();
                int num3 = item.GridId();
                grid = gridKey.Grid;
                if (!num3.Equals(grid.QuadTileId))
                {
                    if (num2 > 0)
                    {
                        num += num2;
                    }
                    continue;
                }
                if (num2 < 0)
                {
                    num2 = -num2;
                    num -= num2;
                }
                TileKey by = new TileKey(item.GridId());
                features = null;
                entities = null;
                byte[] array = null;
                SchemaModel value;
                if (!GetSchemas().TryGetValue((int)item.SchemaId(), out value))
                {
                    throw new InvalidDataException($"Unexpected schema in grid: {item.SchemaId()}");
                }
                byte[] array2 = (GetUsePool() ? BufferPool().RentArray(ReadChunkLength(cachedChunk.GetData(), num, num2, n), false) : new byte[ReadChunkLength(cachedChunk.GetData(), num, num2, n)]);
                byte[] array3 = null;
                try
                {
                    using (MemoryStream data = new MemoryStream(cachedChunk.GetData(), num, num2, writable: false, publiclyVisible: true))
                    {
                        array3 = ReadChunkData(data, 0, array2, n);
                    }
                    Record[] array4 = RecordTable.Parse(array3, 0).GetRecords();
                    for (int i = 0; i < array4.Length; i++)
                    {
                        Record wo = array4[i];
                        switch (wo.GetFieldType())
                        {
                        case BlockKind.Features:
                            features = FeatureRecord.FromBytes(wo.GetPayload(), wo.GetPayloadOffset(), wo.GetPayloadLength(), value);
                            break;
                        case BlockKind.Entities:
                            if (gridKey.Options.Value)
                            {
                                entities = EntityRecord.FromBytes(wo.GetPayload(), wo.GetPayloadOffset(), wo.GetPayloadLength(), value);
                            }
                            break;
                        case BlockKind.RawData:
                            array = new byte[wo.GetPayloadLength()];
                            Buffer.BlockCopy(wo.GetPayload(), wo.GetPayloadOffset(), array, 0, array.Length);
                            break;
                        case BlockKind.Blobs:
                        {
                            if (blobs != null)
                            {
                                throw new InvalidOperationException();
                            }
                            blobs = new List<BlobEntry>();
                            byte[] array5 = new byte[wo.GetPayloadLength()];
                            Buffer.BlockCopy(wo.GetPayload(), wo.GetPayloadOffset(), array5, 0, array5.Length);
                            using (MemoryStream input = new MemoryStream(array5))
                            {
                                using (BinaryReader binaryReader = new BinaryReader(input))
                                {
                                    int num4 = binaryReader.ReadInt32();
                                    for (int j = 0; j < num4; j++)
                                    {
                                        long item2 = binaryReader.ReadInt64();
                                        int count = binaryReader.ReadInt32();
                                        byte[] item3 = binaryReader.ReadBytes(count);
                                        blobs.Add(new BlobEntry(item2, item3));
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
                    if (GetUsePool() && array3 != null)
                    {
                        BufferPool().ReturnArrayWithSize(array2, array3);
                    }
                }
                return new EntityGrid(new GridKey<Flag>(by, gridLevel, gridKey.Options), GetEncoding(), features, entities, array, blobs);
            }
        }
        finally
        {
            if (counters != null)
            {
                counters.ParseWatch.Stop();
            }
        }
        return null;
    }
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
    public void Release(CacheEntry entry)
    {
        if (Interlocked.Decrement(ref referenceCount) <= 0)
        {
            _released?.Invoke(this, new EventArgs());
        }
    }
    protected static int ReadChunkLength(byte[] data, int position, int partialDataLength, ChunkOptions alloc)
    {
        if (data == null)
        {
            throw new ArgumentNullException("data");
        }
        byte b = data[position];
        if ((b & 0x80) != 0)
        {
            VarIntDecoder.ReadVarInt(data, position, out var bytesUsed);
            return (int)bytesUsed;
        }
        if (b == 2)
        {
            return partialDataLength - 1;
        }
        if (b == 4)
        {
            return (int)DecodeStream.GetDecompressedSize(new ArraySegment<byte>(data, position + 1, data.Length - (position + 1)), alloc);
        }
        if (b == 3)
        {
            return partialDataLength * 4;
        }
        throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, StringDecoder.Decode(new byte[] { 1, 82, 71, 57, 117, 100, 67, 66, 114, 98, 109, 57, 51, 73, 71, 104, 118, 100, 121, 66, 48, 98, 121, 66, 107, 90, 87, 78, 118, 98, 88, 66, 121, 90, 88, 78, 122, 97, 87, 57, 117, 73, 71, 69, 103, 89, 110, 108, 48, 90, 83, 66, 104, 99, 110, 74, 104, 101, 83, 66, 51, 97, 88, 82, 111, 73, 71, 69, 103, 97, 71, 86, 104, 90, 71, 86, 121, 73, 71, 74, 53, 100, 71, 85, 103, 100, 109, 70, 115, 100, 87, 85, 103, 98, 50, 89, 103, 101, 122, 66, 57 }), b));
    }
    protected byte[] ReadChunkData(Stream data, int position, byte[] buffer, ChunkOptions memory)
    {
        if (data == null)
        {
            throw new ArgumentNullException("data");
        }
        byte b = (byte)data.ReadByte();
        int num = (int)data.Length;
        if ((b & 0x80) != 0 || b == 4)
        {
            byte[] array = null;
            bool flag = false;
            int num2 = 0;
            data.Position = 0L;
            if (data is MemoryStream memoryStream)
            {
                array = memoryStream.ToArray();
                num2 = position;
            }
            else
            {
                if (GetUsePool())
                {
                    array = BufferPool().RentArray(num, false);
                    flag = true;
                }
                else
                {
                    array = new byte[num];
                }
                data.Read(array, 0, num);
            }
            try
            {
                if ((b & 0x80) != 0)
                {
                    DecompressV8WithHeader(array, num2, num, buffer);
                }
                else
                {
                    using TimingScope scope = TelemetryHub.StartScope(StringDecoder.Decode(new byte[] { 1, 85, 108, 90, 71, 76, 86, 112, 122, 100, 71, 82, 69, 90, 87, 78, 118, 98, 88, 66, 121, 90, 88, 78, 122 }));
                    using DecodeStream decoder = new DecodeStream(new DecoderOptions(memory));
                    decoder.DecodeTo(new ArraySegment<byte>(array, num2 + 1, array.Length - (num2 + 1)), new ArraySegment<byte>(buffer), true);
                }
                return buffer;
            }
            finally
            {
                if (flag)
                {
                    BufferPool().Return(array);
                }
            }
        }
        if (b == 2)
        {
            data.Read(buffer, 0, num - 1);
            return buffer;
        }
        throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, StringDecoder.Decode(new byte[] { 1, 82, 71, 57, 117, 100, 67, 66, 114, 98, 109, 57, 51, 73, 71, 104, 118, 100, 121, 66, 48, 98, 121, 66, 107, 90, 87, 78, 118, 98, 88, 66, 121, 90, 88, 78, 122, 97, 87, 57, 117, 73, 71, 69, 103, 89, 110, 108, 48, 90, 83, 66, 104, 99, 110, 74, 104, 101, 83, 66, 51, 97, 88, 82, 111, 73, 71, 69, 103, 97, 71, 86, 104, 90, 71, 86, 121, 73, 71, 74, 53, 100, 71, 85, 103, 100, 109, 70, 115, 100, 87, 85, 103, 98, 50, 89, 103, 101, 122, 66, 57 }), b));
    }
    private static void DecompressV8WithHeader(byte[] data, int position, int partialDataLength, byte[] buffer)
    {
        int num = VarIntDecoder.ReadVarInt(data, position, out var bytesUsed);
        position += num;
        partialDataLength -= num;
        if (bytesUsed == 0)
        {
            return;
        }
        if (bytesUsed > MaxDecodedSize)
        {
            throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture, StringDecoder.Decode(new byte[] { 1, 86, 72, 74, 53, 97, 87, 53, 110, 73, 72, 82, 118, 73, 71, 82, 108, 89, 50, 57, 116, 99, 72, 74, 108, 99, 51, 77, 103, 101, 122, 66, 57, 73, 71, 74, 53, 100, 71, 86, 122, 73, 72, 100, 111, 97, 87, 78, 111, 73, 71, 108, 122, 73, 71, 104, 112, 90, 50, 104, 108, 99, 105, 66, 48, 97, 71, 70, 117, 73, 69, 49, 104, 101, 70, 78, 108, 100, 109, 86, 117, 87, 109, 108, 119, 82, 71, 86, 106, 98, 50, 49, 119, 99, 109, 86, 122, 99, 50, 108, 118, 98, 108, 78, 112, 101, 109, 85, 103, 98, 50, 89, 103, 101, 122, 70, 57 }), bytesUsed, MaxDecodedSize));
        }
        using (MemoryStream memoryStream = new MemoryStream(buffer))
        {
            byte[] array = new byte[partialDataLength];
            Array.Copy(data, position, array, 0, partialDataLength);
            using (MemoryStream input = new MemoryStream(array))
            {
                LzmaDecoder md = new LzmaDecoder();
                md.SetDecoderProperties(defaultProperties);
                md.Code(input, memoryStream, array.Length, bytesUsed, null);
            }
        }
    }
    public void AddFaulted(Action<Exception> gep)
    {
        Action<Exception> eventHandler = _faulted;
        Action<Exception> eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            Action<Exception> value = (Action<Exception>)Delegate.Combine(eventHandler2, gep);
            eventHandler = Interlocked.CompareExchange(ref _faulted, value, eventHandler2);
        }
        while (eventHandler != eventHandler2);
    }
    public void RemoveFaulted(Action<Exception> gep)
    {
        Action<Exception> eventHandler = _faulted;
        Action<Exception> eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            Action<Exception> value = (Action<Exception>)Delegate.Remove(eventHandler2, gep);
            eventHandler = Interlocked.CompareExchange(ref _faulted, value, eventHandler2);
        }
        while (eventHandler != eventHandler2);
    }
    public void AddReleased(EventHandler gep)
    {
        EventHandler eventHandler = _released;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, gep);
            eventHandler = Interlocked.CompareExchange(ref _released, value, eventHandler2);
        }
        while (eventHandler != eventHandler2);
    }
    public void RemoveReleased(EventHandler gep)
    {
        EventHandler eventHandler = _released;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, gep);
            eventHandler = Interlocked.CompareExchange(ref _released, value, eventHandler2);
        }
        while (eventHandler != eventHandler2);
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
    public string[] GetSegmentNames()
    {
        string[] names = new string[GetSegments().Count];
        GetSegments().Keys.CopyTo(names, 0);
        return names;
    }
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
