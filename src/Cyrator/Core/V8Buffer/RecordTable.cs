using System;

/// <summary>
/// The kinds of record in a decoded grid chunk.
/// </summary>
internal enum BlockKind
{
    Features,
    Entities,
    RawData,
    Blobs
}

/// <summary>
/// One record of a <see cref="RecordTable"/>: a kind and a slice of the chunk's bytes.
/// </summary>
internal sealed class Record
{
    private readonly BlockKind kind;
    private readonly byte[] payload;
    private readonly int offset;
    private readonly int length;

    public Record(BlockKind kind, byte[] payload, int offset, int length)
    {
        this.kind = kind;
        this.payload = payload;
        this.offset = offset;
        this.length = length;
    }

    public BlockKind GetFieldType() { return kind; }
    public byte[] GetPayload() { return payload; }
    public int GetPayloadOffset() { return offset; }
    public int GetPayloadLength() { return length; }
}

/// <summary>
/// The records of a decoded grid chunk: int32 count, then count x (int32 kind, int32 length, payload), little-endian.
/// </summary>
internal sealed class RecordTable
{
    private readonly Record[] records;

    private RecordTable(Record[] records)
    {
        this.records = records;
    }

    public Record[] GetRecords() { return records; }

    public static RecordTable Parse(byte[] data, int offset)
    {
        Record[] records = new Record[BitConverter.ToInt32(data, offset)];
        int position = offset + 4;
        for (int i = 0; i < records.Length; i++)
        {
            BlockKind kind = (BlockKind)BitConverter.ToInt32(data, position);
            int length = BitConverter.ToInt32(data, position + 4);
            records[i] = new Record(kind, data, position + 8, length);
            position += 8 + length;
        }
        return new RecordTable(records);
    }
}
