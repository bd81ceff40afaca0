/*
 * Holds a chunk-id table that is built row by row, written to a stream and read back through a
 * schema, and a plain chunk record that compares by value. ChunkTable.Create starts an empty table
 * and AddChunk appends ids while bumping counters shared with any parent table. Save emits a
 * version byte, the row count and the id column. ChunkRow.Read reverses this: it skips the version
 * byte, reads the count and decodes the column into a row list. ChunkInfo copies its two integers
 * from chunk items, writes them into index entries and compares by those two values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

internal class ChunkTable : MessageBase
{
    internal int ChunkCount;
    internal IList<int> ChunkIds;
    private IList<int>[] lengthsToUpdate;

    public override int ComputeSize() {
        // Fixed 12 bytes plus 4 per chunk id, so 5 ids give 12 + 20 = 32.
        var size = 12;
        if (ChunkIds != null) size += (ChunkIds.Count * 4);
        return size;
    }

    /// <summary>
    /// Decodes the schema entry named RegionEntry. The stream is sequential, so child-table
    /// sections are skipped by their length prefixes after a leading byte array, and every field is
    /// consumed in schema order. Only ChunkId is decoded; any other field is skipped by its length
    /// so later fields stay aligned.
    /// </summary>
    internal static ChunkTable ReadChunks(SchemaStreamReader reader, SchemaModel schema) {
        var table = schema.FindByName("RegionEntry");
        var value = new ChunkTable();
        if (table.HasChildTables()) {
            reader.ReadDeltaByteArray();
            foreach (var child in table.GetChildren()) {
                var length = reader.ReadVarUInt();
                reader.SkipBytes(length);
            }
        }
        foreach (var field in table.GetFields()) {
            var field_length = reader.ReadVarUInt();
            if (field.GetLabel() == "ChunkId") {
                value.ChunkIds = reader.ReadDeltaInt32Array();
            } else {
                reader.SkipBytes(field_length);
            }
        }
        return value;
    }

    public void Save(Stream output) {
        // Leading byte that ChunkRow.Read discards before reading the row count.
        output.WriteByte((byte)1);
        var writer = new PrimitiveArrayWriter(output);
        writer.WriteVarInt(ChunkCount);
        RegisterWriters(writer);
    }

    internal void RegisterWriters(PrimitiveArrayWriter writer) {
        writer.WriteNested(new Action<PrimitiveArrayWriter>(WriteChunkIds));
    }

    /// <summary>
    /// The lists passed in are per-record counters owned by a parent table, kept so AddChunk can
    /// credit each new chunk to the parent's current record.
    /// </summary>
    internal static ChunkTable Create(params IList<int>[] lengthToUpdate) {
        var value = new ChunkTable();
        value.lengthsToUpdate = lengthToUpdate;
        value.ChunkIds = new List<int>();
        return value;
    }

    public void AddChunk(int ChunkId) {
        // Credits the chunk to the last, current record of each parent counter. The parent must
        // have added that slot first, or indexing Count - 1 on an empty list throws.
        foreach (var list in lengthsToUpdate) list[list.Count - 1]++;
        ChunkCount++;
        ChunkIds.Add(ChunkId);
    }

    public void Finish() {
        new PrefixSplitter();
    }

    public ChunkTable() {
    }

    private void WriteChunkIds(PrimitiveArrayWriter writer) {
        writer.WriteInt32Sequence(ChunkIds);
    }
}

internal class ChunkRow : ViewBase<ChunkTable>
{
    public ChunkRow() {
    }

    internal ChunkRow(ChunkTable message, int index) : base(message, index) {
    }

    public int GetChunkId() {
        // An absent column or a row past its end reads as 0 rather than throwing.
        if (GetMessage().ChunkIds == null) return 0;
        if (GetMessage().ChunkIds.Count <= GetRowIndex()) return 0;
        return GetMessage().ChunkIds[GetRowIndex()];
    }

    public override string ToString() {
        var _sb = new StringBuilder();
        _sb.AppendFormat(CultureInfo.InvariantCulture, "ChunkId: {0}", FormatValue(GetChunkId()));
        return _sb.ToString();
    }

    public static IList<ChunkRow> Read(Stream stream, SchemaModel schema) {
        if (stream == null) throw new ArgumentNullException("stream");
        if (schema == null) throw new ArgumentNullException("schema");
        // Skips the version byte written by Save. The variable-length integer that follows is the
        // row count, used as the segment covering rows 0 to count - 1.
        stream.ReadByte();
        using (var reader = new SchemaStreamReader(stream)) {
            var position = reader.ReadVarUInt();
            return new ChunkList<ChunkRow, ChunkTable>(ChunkTable.ReadChunks(reader, schema), new Segment(0, position));
        }
    }

    /// <summary>
    /// Only lists produced by Read carry a source count; any other list, including null, reports 0.
    /// </summary>
    public static int GetRecordCount(IList<ChunkRow> table) {
        var asTable = table as ChunkList<ChunkRow, ChunkTable>;
        if (asTable != null) return asTable.SourceCount();
        return 0;
    }

    public static ChunkTable CreateEmpty() {
        return ChunkTable.Create();
    }
}

internal static class EqualityHelper {
    /// <summary>
    /// Null-safe: two nulls are equal, one null is not, and otherwise the first value's Equals
    /// decides.
    /// </summary>
    public static bool ValueEquals<T0>(T0 a, T0 b) {
        bool aNull = (object)a == null;
        bool bNull = (object)b == null;
        if (aNull != bNull) return false;
        return aNull || a.Equals(b);
    }

    public static bool SequenceEquals<T0>(IList<T0> a, IList<T0> b) {
        // A null list equals only another null list, so null and empty differ. Otherwise the
        // lengths must match and elements compare pairwise.
        if (a == null) return b == null;
        if (b == null) return false;
        int len = a.Count;
        if (len != b.Count) return false;
        for (int i = 0; i < len; i++) if (!ValueEquals(a[i], b[i])) return false;
        return true;
    }
}

internal abstract class PropertyWriter {
    public abstract void WriteProperty(SerializableObject owner, string name, object value);

    protected PropertyWriter() {
    }
}

internal abstract class SerializableObject {
    public abstract void Accept(PropertyWriter writer);

    protected SerializableObject() {
    }
}

internal class ChunkInfo : SerializableObject
{
    private int chunkId;
    private int dataVersion;

    public int GetChunkId() {
        return chunkId;
    }

    public void SetChunkId(int value) {
        chunkId = value;
    }

    public int GetDataVersion() {
        return dataVersion;
    }

    public void SetDataVersion(int value) {
        dataVersion = value;
    }

    public ChunkInfo() {
    }

    public ChunkInfo(ChunkItem item) {
        CopyFrom(item);
    }

    internal void CopyFrom(ChunkItem item) {
        SetChunkId(item.ChunkId);
        SetDataVersion(item.DataVersion);
    }

    public void WriteTo(DataIndexEntry entry) {
        entry.Add(GetChunkId(), GetDataVersion());
    }

    public override void Accept(PropertyWriter writer) {
        writer.WriteProperty(this, "ChunkId", GetChunkId());
        writer.WriteProperty(this, "DataVersion", GetDataVersion());
    }

    /// <summary>
    /// Feeds every chunk into one fresh entry and finalises it with Finish before writing. It then
    /// returns the bytes of the memory stream.
    /// </summary>
    public static byte[] SerializeAll(IEnumerable<ChunkInfo> chunks) {
        var entry = ChunkItem.CreateEmpty();
        foreach (var chunk in chunks) chunk.WriteTo(entry);
        entry.Finish();
        using (var stream = new MemoryStream()) {
            entry.WriteTo(stream);
            return stream.ToArray();
        }
    }

    public override bool Equals(object obj) {
        return EqualsChunk(obj as ChunkInfo);
    }

    private bool EqualsChunk(ChunkInfo other) {
        if ((object)other == null) return false;
        if (!EqualityHelper.ValueEquals(GetChunkId(), other.GetChunkId())) return false;
        if (!EqualityHelper.ValueEquals(GetDataVersion(), other.GetDataVersion())) return false;
        return true;
    }

    public override int GetHashCode() {
        // Folds in each field and then mixes with a shift pair. Since an int hashes to itself,
        // chunk 1 with version 0 goes 1, then 2048, then 2048 again, then 4194304.
        int hash = 0;
        hash ^= GetChunkId().GetHashCode();
        hash = (hash << 11) ^ (hash >> 21);
        hash ^= GetDataVersion().GetHashCode();
        hash = (hash << 11) ^ (hash >> 21);
        return hash;
    }

    public static bool operator ==(ChunkInfo a, ChunkInfo b) {
        // Casting to object compares references without re-entering this operator. A null left
        // side equals only a null right side.
        if ((object)a == null) return (object)b == null;
        return a.Equals(b);
    }

    public static bool operator !=(ChunkInfo a, ChunkInfo b) {
        return !(a == b);
    }
}
