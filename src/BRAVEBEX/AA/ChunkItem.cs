internal class ChunkItem : ViewBase<DataIndexEntry>
{
    public static System.Collections.Generic.IList<ChunkItem> ReadChunks(byte[] data, int offset, int count, SchemaModel schema)
    {
        if (schema == null)
        {
            throw new System.ArgumentNullException("schema");
        }
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream(data, offset, count, false, true))
        {
            stream.ReadByte();
            using (SchemaStreamReader reader = new SchemaStreamReader(stream, data, offset))
            {
                int length = reader.ReadVarUInt();
                return new ChunkList<ChunkItem, DataIndexEntry>(DataIndexEntry.ReadEntry(reader, schema), new Segment(0, length));
            }
        }
    }
    public int ChunkId
    {
        get
        {
            if (GetMessage().ChunkIds == null)
            {
                return 0;
            }
            if (GetMessage().ChunkIds.Count <= GetRowIndex())
            {
                return 0;
            }
            return GetMessage().ChunkIds[GetRowIndex()];
        }
    }
    public int DataVersion
    {
        get
        {
            if (GetMessage().DataVersions == null)
            {
                return 0;
            }
            if (GetMessage().DataVersions.Count <= GetRowIndex())
            {
                return 0;
            }
            return GetMessage().DataVersions[GetRowIndex()];
        }
    }
    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "ChunkId: {0}", ViewBase<DataIndexEntry>.FormatValue(ChunkId));
        builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, ", DataVersion: {0}", ViewBase<DataIndexEntry>.FormatValue(DataVersion));
        return builder.ToString();
    }
    public ChunkItem()
    {
    }
    internal ChunkItem(DataIndexEntry populated, int offset) : base(populated, offset)
    {
    }
    public static System.Collections.Generic.IList<ChunkItem> ReadChunksFromStream(System.IO.Stream stream, SchemaModel schema)
    {
        if (stream == null)
        {
            throw new System.ArgumentNullException("stream");
        }
        if (schema == null)
        {
            throw new System.ArgumentNullException("schema");
        }
        stream.ReadByte();
        using (SchemaStreamReader reader = new SchemaStreamReader(stream))
        {
            int length = reader.ReadVarUInt();
            return new ChunkList<ChunkItem, DataIndexEntry>(DataIndexEntry.ReadEntry(reader, schema), new Segment(0, length));
        }
    }
    public static int GetCount(System.Collections.Generic.IList<ChunkItem> list)
    {
        if (list is ChunkList<ChunkItem, DataIndexEntry> chunks)
        {
            return chunks.SourceCount();
        }
        return 0;
    }
    public static DataIndexEntry CreateEmpty()
    {
        return DataIndexEntry.Create(System.Array.Empty<System.Collections.Generic.IList<int>>());
    }
}
