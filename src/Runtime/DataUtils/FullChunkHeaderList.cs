/*
 * Defines the chunk-level wire format: a row view over decoded chunk header columns, and message
 * types that carry data indexes, chunk indexes and chunk responses. A header block is read by
 * skipping a marker byte and reading a row count; FullChunkHeaderEntry then decodes the columns
 * against a SchemaModel, and FullChunkHeaderList reads one row from them with zero as the
 * fallback. A chunk response is a list of parts, each written as a one-byte kind tag followed by
 * its payload. Lengths and ids go through the varint helpers in BinaryExtensions, so writers and
 * readers must use them in the same order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Maps.Unity;













/// <summary>
/// Row view built from a FullChunkHeaderEntry and a row index; the accessors read that row from the
/// columns GetMessage returns.
/// </summary>
internal class FullChunkHeaderList : ViewBase<FullChunkHeaderEntry>
{
    /// <summary>
    /// Decodes a header block from count bytes of buffer, starting at offset; the MemoryStream is
    /// read-only and publicly visible, and SchemaStreamReader also receives the buffer and offset.
    /// </summary>
    public static IList<FullChunkHeaderList> FromBytes(byte[] buffer, int offset, int count, SchemaModel schema)
    {
        if (schema == null)
        {
            throw new ArgumentNullException("schema");
        }

        using (MemoryStream memoryStream = new MemoryStream(buffer, offset, count, false, true))
        {
            // Discards the one-byte marker that FullChunkHeaderEntry.WriteTo places in front of
            // the entry count.
            memoryStream.ReadByte();
            using (SchemaStreamReader reader = new SchemaStreamReader(memoryStream, buffer, offset))
            {
                // Row count written by WriteTo as EntryCount; it becomes the length of the segment
                // handed to ChunkList along with the decoded columns.
                int length = reader.ReadVarUInt();
                return new ChunkList<FullChunkHeaderList, FullChunkHeaderEntry>(FullChunkHeaderEntry.ReadEntry(reader, schema), new Segment(0, length));
            }
        }
    }

    public FullChunkHeaderList()
    {

    }


    internal FullChunkHeaderList(FullChunkHeaderEntry entry, int index)
        : base(entry, index)
    {
    }


    /// <summary>
    /// Returns the grid id of this row, or 0 when the column is absent or shorter than the row
    /// index; e.g. with three GridIds and row 5 the result is 0, the same value as a stored 0.
    /// </summary>
    public int GridId()
    {
        if (GetMessage().GridIds == null)
        {
            return 0;
        }
        else if (GetMessage().GridIds.Count <= GetRowIndex())
        {
            return 0;
        }
        return GetMessage().GridIds[GetRowIndex()];
    }


    /// <summary>
    /// Same fallback rule as GridId, applied to the Sizes column.
    /// </summary>
    public int Size()
    {
        if (GetMessage().Sizes == null)
        {
            return 0;
        }
        else if (GetMessage().Sizes.Count <= GetRowIndex())
        {
            return 0;
        }
        return GetMessage().Sizes[GetRowIndex()];
    }


    /// <summary>
    /// Same fallback rule, applied to the 16-bit SchemaIds column.
    /// </summary>
    public short SchemaId()
    {
        if (GetMessage().SchemaIds == null)
        {
            return 0;
        }
        else if (GetMessage().SchemaIds.Count <= GetRowIndex())
        {
            return 0;
        }
        return GetMessage().SchemaIds[GetRowIndex()];
    }


    /// <summary>
    /// Builds "GridId: …, Size: …, SchemaId: …" in that order; each value goes through FormatValue
    /// with the invariant culture, so the output does not depend on the thread's locale.
    /// </summary>
    public override string ToString()
    {
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "GridId: {0}", FormatValue(GridId()));
        stringBuilder.AppendFormat(CultureInfo.InvariantCulture, ", Size: {0}", FormatValue(Size()));

        stringBuilder.AppendFormat(CultureInfo.InvariantCulture, ", SchemaId: {0}", FormatValue(SchemaId()));
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Stream counterpart of FromBytes with the same layout; both arguments are checked for null
    /// before any byte is read.
    /// </summary>
    public static IList<FullChunkHeaderList> FromStream(Stream stream, SchemaModel schema)
    {
        if (stream == null)
        {
            throw new ArgumentNullException("stream");
        }

        if (schema == null)
        {
            throw new ArgumentNullException("schema");
        }

        // Skips the marker byte, as FromBytes does.
        stream.ReadByte();

        using (SchemaStreamReader reader = new SchemaStreamReader(stream))
        {

            int length = reader.ReadVarUInt();
            return new ChunkList<FullChunkHeaderList, FullChunkHeaderEntry>(FullChunkHeaderEntry.ReadEntry(reader, schema), new Segment(0, length));
        }
    }

    /// <summary>
    /// Returns the source count only when the list is the ChunkList built by FromBytes or
    /// FromStream; any other list, or null, yields 0.
    /// </summary>
    public static int GetCount(IList<FullChunkHeaderList> list)
    {
        ChunkList<FullChunkHeaderList, FullChunkHeaderEntry> chunkList = list as ChunkList<FullChunkHeaderList, FullChunkHeaderEntry>;
        if (chunkList != null)
        {
            return chunkList.SourceCount();
        }

        return 0;

    }


    /// <summary>
    /// Create with no arguments receives an empty params array, so Add on the result updates only
    /// the entry's own columns and EntryCount.
    /// </summary>
    public static FullChunkHeaderEntry CreateEmpty()
    {
        return FullChunkHeaderEntry.Create();
    }


}

/// <summary>
/// One chunk record: an id, a version and an ordered array of parts; WriteTo and ReadFrom mirror
/// each other.
/// </summary>
internal sealed class ChunkResponse
{
    private ushort id;
    private int version;
    private ChunkPart[] parts;
    public ushort Id()
    {
        return id;
    }


    public void SetId(ushort value)
    {
        id = value;
    }


    public int Version()
    {
        return version;
    }


    public void SetVersion(int value)
    {
        version = value;
    }


    public ChunkPart[] Parts()
    {
        return parts;
    }
    public void SetParts(ChunkPart[] value)
    {
        parts = value;
    }


    public void WriteTo(System.IO.BinaryWriter writer)
    {
        BinaryExtensions.WriteVarInt32(writer, Id());
        BinaryExtensions.WriteVarInt32(writer, Version());
        // The part count is written as a varint of the short; ReadFrom reads it back with
        // ReadVarInt16 and rejects a negative value.
        BinaryExtensions.WriteInt16(writer, (short)Parts().Length);
        for (int i = 0; i < Parts().Length; i++)
        {
            ChunkPart part = Parts()[i];
            // Each part is prefixed by its MemberKind as one byte, so ReadFrom can choose the
            // class that parses the payload.
            writer.Write((byte)part.Kind());
            part.WritePayload(writer);
        }
    }
    public static ChunkResponse ReadFrom(System.IO.BinaryReader reader)
    {
        ChunkResponse response = new ChunkResponse();
        response.SetId(BinaryExtensions.ReadVarUInt16(reader));
        response.SetVersion(reader.ReadVarInt32());
        short partCount = reader.ReadVarInt16();
        if (partCount < 0)
        {
            throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture, "Invalid data detected in ChunkResponse\\Deserialize; part count: {0}", partCount));
        }
        // The array is sized before the loop, so the parts are filled in wire order.
        response.SetParts(new ChunkPart[partCount]);
        for (int i = 0; i < partCount; i++)
        {
            // The tag byte is cast to MemberKind and matched against the four part kinds.
            switch ((MemberKind)reader.ReadByte())
            {
                case MemberKind.FullChunkData:
                    response.Parts()[i] = FullChunkDataPart.ReadFrom(reader);
                    break;
                case MemberKind.ChunkDelta:
                    response.Parts()[i] = ChunkDeltaPart.ReadFrom(reader);
                    break;
                case MemberKind.ChunkRange:
                    response.Parts()[i] = ChunkRangePart.ReadFrom(reader);
                    break;
                case MemberKind.ChunkCount:
                    response.Parts()[i] = ChunkCountPart.ReadFrom(reader);
                    break;
                // An unknown tag stops the read, because parts carry no common length prefix that
                // would allow skipping the payload.
                default:
                    throw new Exception(StringDecoder.Decode(new byte[] { 1, 86, 87, 53, 122, 100, 88, 66, 119, 98, 51, 74, 48, 90, 87, 81, 103, 82, 71, 70, 48, 89, 86, 74, 108, 99, 51, 66, 118, 98, 110, 78, 108, 85, 71, 70, 121, 100, 70, 82, 53, 99, 71, 85, 61 }));
            }
        }
        return response;
    }
}
/// <summary>
/// Base for chunk response parts. The kind fixed at construction is the tag that ChunkResponse
/// writes before WritePayload, so each subclass must pass the MemberKind under which
/// ChunkResponse.ReadFrom dispatches to it.
/// </summary>
internal abstract class ChunkPart
{
    public abstract void WritePayload(System.IO.BinaryWriter writer);
    public ChunkPart(MemberKind kind)
    {
        this.kind = kind;
    }
    private readonly MemberKind kind;
    public MemberKind Kind()
    {
        return kind;
    }
}
/// <summary>
/// Non-negative version number with value equality.
/// </summary>
internal class DataVersion : IEquatable<DataVersion>
{
    private readonly int value;

    public DataVersion(int value)
    {
        if (value < 0)
        {
            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "DataVersion cannot be negative to ${0}", value));
        }
        this.value = value;
    }
    public int Value()
    {
        return value;
    }
    public bool Equals(DataVersion other)
    {
        // other?.Value() is null when other is null, so the & with otherValue != null makes
        // Equals(null) false; e.g. versions 3 and 3 give true, while 3 and null give false.
        int? otherValue = other?.Value();
        int ownValue = Value();
        return otherValue.GetValueOrDefault() == ownValue & otherValue != null;
    }


    /// <summary>
    /// Implicit conversion to int; applied to a null DataVersion it throws NullReferenceException.
    /// </summary>
    public static implicit operator int(DataVersion version)
    {
        return version.Value();
    }
    /// <summary>
    /// Explicit because it can throw: it goes through the constructor, which rejects negative ints.
    /// </summary>
    public static explicit operator DataVersion(int value)
    {
        return new DataVersion(value);
    }
    public override string ToString()
    {
        return Value().ToString();
    }
    /// <summary>
    /// The hash comes from the same int that Equals compares, so equal versions hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        return Value().GetHashCode();
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as DataVersion);
    }


}
/// <summary>
/// Pairs a 16-bit chunk id with an offset, each written as a varint; Offset must be non-negative
/// because WriteVarInt32 throws on negative input.
/// </summary>
internal sealed class ChunkIndexEntry
{
    private ushort id;
    public int Offset;
    public ushort Id()
    {
        return id;
    }


    public void SetId(ushort value)
    {
        id = value;
    }


    public void WriteTo(BinaryWriter writer)
    {
        BinaryExtensions.WriteVarInt32(writer, Id());
        BinaryExtensions.WriteVarInt32(writer, Offset);
    }
    public static ChunkIndexEntry ReadFrom(BinaryReader reader)
    {
        ChunkIndexEntry entry = new ChunkIndexEntry();
        // ReadVarUInt16 accepts at most three bytes and keeps only the low 16 bits.
        entry.SetId(BinaryExtensions.ReadVarUInt16(reader));
        entry.Offset = BinaryExtensions.ReadVarInt32(reader);
        return entry;
    }
}
/// <summary>
/// Part holding a header byte block and a data byte block. Both lengths are written before both
/// blocks, so the reader knows both sizes before it reads any payload.
/// </summary>
internal sealed class FullChunkDataPart : ChunkPart
{
    private byte[] headerBytes;
    private byte[] dataBytes;
    public FullChunkDataPart()
        : base(MemberKind.FullChunkData)
    {
    }
    public byte[] HeaderBytes()
    {
        return headerBytes;
    }
    public void SetHeaderBytes(byte[] value)
    {
        headerBytes = value;
    }
    public byte[] DataBytes()
    {
        return dataBytes;
    }
    public void SetDataBytes(byte[] value)
    {
        dataBytes = value;
    }
    public override void WritePayload(System.IO.BinaryWriter writer)
    {
        // Both arrays must be non-empty; an empty one makes the write throw, which matches the
        // read side's check that both sizes are greater than 0.
        if ((HeaderBytes().Length != 0) && (DataBytes().Length != 0))
        {
            writer.WriteVarInt32(HeaderBytes().Length);
            writer.WriteVarInt32(DataBytes().Length);
            writer.Write(HeaderBytes());
            writer.Write(DataBytes());
            return;
        }
        throw new System.IO.InvalidDataException(string.Format(CultureInfo.InvariantCulture, "Invalid data detected in FullChunkDataResponsePart\\SerializeTo; FullChunkHeaderFOM length: {0}; FullChunkDataBytes length: {1}", HeaderBytes().Length, DataBytes().Length));
    }
    public static FullChunkDataPart ReadFrom(System.IO.BinaryReader reader)
    {
        FullChunkDataPart part = new FullChunkDataPart();
        int headerSize = reader.ReadVarInt32();
        int dataSize = reader.ReadVarInt32();
        // Sizes of 0 or below are rejected before any payload is read.
        if ((headerSize > 0) && (dataSize > 0))
        {
            part.SetHeaderBytes(ReadBytesIncrementally(reader, headerSize));
            part.SetDataBytes(ReadBytesIncrementally(reader, dataSize));
            return part;
        }
        throw new System.IO.InvalidDataException(string.Format(CultureInfo.InvariantCulture, "Invalid data detected in FullChunkDataResponsePart\\Deserialize; HeaderSize length: {0}; DataSize length: {1}", headerSize, dataSize));
    }
    /// <summary>
    /// Callers pass only positive counts here. Reads go in blocks of at most 81920 bytes and stop
    /// early if the reader returns nothing, so the array can be shorter than count.
    /// </summary>
    private static byte[] ReadBytesIncrementally(System.IO.BinaryReader reader, int count)
    {
        int remaining = count;
        using (MemoryStream buffer = new MemoryStream())
        {
            while (remaining > 0)
            {
                byte[] block = reader.ReadBytes(Math.Min(remaining, 81920));
                if (block.Length == 0)
                {
                    break;
                }
                buffer.Write(block, 0, block.Length);
                remaining -= block.Length;
            }
            return buffer.ToArray();
        }
    }
}
/// <summary>
/// Part carrying a start, a length, a count and raw data; the data goes on the wire without a
/// length prefix of its own.
/// </summary>
internal sealed class ChunkDeltaPart : ChunkPart
{

    public int Start()
    {
        return start;
    }
    private void SetStart(int value)
    {
        start = value;
    }
    private int start;
    public int Length()
    {
        return length;
    }
    private void SetLength(int value)
    {
        length = value;
    }
    private int length;
    public short Count()
    {
        return count;
    }
    private void SetCount(short value)
    {
        count = value;
    }
    private short count;
    public byte[] Data()
    {
        return data;
    }
    private void SetData(byte[] value)
    {
        data = value;
    }
    private byte[] data;
    public ChunkDeltaPart()
        : base(MemberKind.ChunkDelta)
    {
    }
    public override void WritePayload(System.IO.BinaryWriter writer)
    {
        BinaryExtensions.WriteVarInt32(writer, Start());
        BinaryExtensions.WriteVarInt32(writer, Length());
        BinaryExtensions.WriteInt16(writer, Count());
        // Data is written raw, so its size must equal Length(); ReadFrom asks for exactly Length()
        // bytes, and a mismatch would misalign the next part.
        writer.Write(Data());
    }
    public static ChunkDeltaPart ReadFrom(System.IO.BinaryReader reader)
    {
        ChunkDeltaPart part = new ChunkDeltaPart();
        part.SetStart(reader.ReadVarInt32());
        part.SetLength(reader.ReadVarInt32());
        // Count is stored, but it plays no part in how much data is read.
        part.SetCount(reader.ReadVarInt16());
        // BinaryReader.ReadBytes returns fewer bytes than requested if the stream ends, so Data
        // can be shorter than Length().
        part.SetData(reader.ReadBytes(part.Length()));
        return part;
    }
}
/// <summary>
/// Top-level message holding data index records; the record count is a single byte, so the reader
/// allocates between 0 and 255 entries.
/// </summary>
internal sealed class DataIndexMessage : SerializableBase
{
    private DataIndexResponse[] entries;
    public DataIndexResponse[] Entries()
    {
        return entries;
    }
    private void SetEntries(DataIndexResponse[] value)
    {
        entries = value;
    }
    public override void SerializeTo(System.IO.BinaryWriter writer)
    {
        writer.Write((byte)Entries().Length);
        for (int i = 0; i < Entries().Length; i++)
        {
            Entries()[i].WriteTo(writer);
        }
    }
    public override void WriteTo(System.IO.Stream output)
    {
        if (output == null)
        {
            throw new ArgumentNullException("output");
        }

        // leaveOpen is true, so disposing the writer flushes it but leaves the caller's stream
        // open.
        using (BinaryWriter binaryWriter = new BinaryWriter(output, System.Text.Encoding.UTF8, true))
        {


            SerializeTo(binaryWriter);
        }
    }
    public static DataIndexMessage ReadFrom(System.IO.Stream input)
    {
        if (input == null)
        {
            throw new ArgumentNullException("input");
        }

        DataIndexMessage message = new DataIndexMessage();
        // The reader is also created with leaveOpen, so the input stream stays open after the
        // reader is disposed.
        using (BinaryReader binaryReader = new BinaryReader(input, System.Text.Encoding.UTF8, true))
        {


            byte entryCount = binaryReader.ReadByte();
            message.SetEntries(new DataIndexResponse[entryCount]);
            for (int i = 0; i < message.Entries().Length; i++)
            {
                // Records are read in turn; an invalid record throws, and no partial message is
                // returned.
                message.Entries()[i] = DataIndexResponse.ReadFrom(binaryReader);
            }
        }
        return message;
    }
}
/// <summary>
/// Message holding chunk responses; unlike the two index messages, its count is a varint, so it is
/// not limited to one byte.
/// </summary>
internal sealed class ChunkResponseMessage : SerializableBase
{
    private ChunkResponse[] chunks;
    public ChunkResponse[] Chunks()
    {
        return chunks;
    }
    private void SetChunks(ChunkResponse[] value)
    {
        chunks = value;
    }
    public override void SerializeTo(System.IO.BinaryWriter writer)
    {
        BinaryExtensions.WriteVarInt32(writer, Chunks().Length);
        for (int i = 0; i < Chunks().Length; i++)
        {
            Chunks()[i].WriteTo(writer);
        }
    }
    public override void WriteTo(System.IO.Stream output)
    {
        // There is no explicit null check; a null stream makes the BinaryWriter constructor throw
        // ArgumentNullException.
        using (BinaryWriter binaryWriter = new BinaryWriter(output, System.Text.Encoding.UTF8, true))
        {


            SerializeTo(binaryWriter);
        }
    }
    public static ChunkResponseMessage ReadFrom(System.IO.BinaryReader reader)
    {
        ChunkResponseMessage message = new ChunkResponseMessage();
        // A varint that decodes to a negative count makes the array creation throw
        // OverflowException.
        int chunkCount = reader.ReadVarInt32();
        message.SetChunks(new ChunkResponse[chunkCount]);
        for (int i = 0; i < message.Chunks().Length; i++)
        {
            message.Chunks()[i] = ChunkResponse.ReadFrom(reader);
        }
        return message;
    }
    /// <summary>
    /// Wraps the stream in a BinaryReader that stays open afterwards and delegates to the reader
    /// overload.
    /// </summary>
    public static ChunkResponseMessage ReadFrom(System.IO.Stream input)
    {
        ChunkResponseMessage result;
        using (BinaryReader binaryReader = new BinaryReader(input, System.Text.Encoding.UTF8, true))
        {


            result = ReadFrom(binaryReader);
        }
        return result;
    }
}
/// <summary>
/// Message holding chunk index entries, again with a one-byte count.
/// </summary>
internal sealed class ChunkIndexMessage : SerializableBase
{
    private ChunkIndexEntry[] indexes;
    public ChunkIndexEntry[] Indexes()
    {
        return indexes;
    }

    private void SetIndexes(ChunkIndexEntry[] value)
    {
        indexes = value;
    }
    public override void SerializeTo(System.IO.BinaryWriter writer)
    {
        writer.Write((byte)Indexes().Length);
        for (int i = 0; i < Indexes().Length; i++)
        {
            Indexes()[i].WriteTo(writer);
        }
    }
    public override void WriteTo(System.IO.Stream output)
    {
        if (output == null)
        {
            throw new ArgumentNullException("output");
        }

        using (BinaryWriter binaryWriter = new BinaryWriter(output, System.Text.Encoding.UTF8, true))
        {


            SerializeTo(binaryWriter);
        }

    }
    public static ChunkIndexMessage ReadFrom(System.IO.Stream input)
    {
        if (input == null)
        {
            throw new ArgumentNullException("input");
        }

        ChunkIndexMessage message = new ChunkIndexMessage();
        using (BinaryReader binaryReader = new BinaryReader(input, System.Text.Encoding.UTF8, true))
        {


            // A count of 0 gives an empty array, and no entries are read.
            byte indexCount = binaryReader.ReadByte();
            message.SetIndexes(new ChunkIndexEntry[indexCount]);
            for (int i = 0; i < indexCount; i++)
            {
                message.Indexes()[i] = ChunkIndexEntry.ReadFrom(binaryReader);
            }
        }
        return message;
    }
}
/// <summary>
/// Part carrying an offset, a size and a data block of Size() bytes.
/// </summary>
internal sealed class ChunkRangePart : ChunkPart
{

    public int Offset()
    {
        return offset;
    }
    private void SetOffset(int value)
    {
        offset = value;
    }
    private int offset;
    public int Size()
    {
        return size;
    }
    private void SetSize(int value)
    {
        size = value;
    }
    private int size;
    public byte[] Data()
    {
        return data;
    }
    private void SetData(byte[] value)
    {
        data = value;
    }
    private byte[] data;
    public ChunkRangePart()
        : base(MemberKind.ChunkRange)
    {
    }
    public override void WritePayload(System.IO.BinaryWriter writer)
    {
        BinaryExtensions.WriteVarInt32(writer, Offset());
        BinaryExtensions.WriteVarInt32(writer, Size());
        // Data has no prefix of its own; ReadFrom relies on Size() to know how many bytes follow.
        writer.Write(Data());
    }
    public static ChunkRangePart ReadFrom(System.IO.BinaryReader reader)
    {
        ChunkRangePart part = new ChunkRangePart();
        part.SetOffset(reader.ReadVarInt32());
        part.SetSize(reader.ReadVarInt32());
        part.SetData(reader.ReadBytes(part.Size()));
        return part;
    }
}
/// <summary>
/// Part carrying a single count written as a varint.
/// </summary>
internal sealed class ChunkCountPart : ChunkPart
{

    public int Count()
    {
        return count;
    }
    private void SetCount(int value)
    {
        count = value;
    }
    private int count;
    public ChunkCountPart()
        : base(MemberKind.ChunkCount)
    {
    }
    public override void WritePayload(System.IO.BinaryWriter writer)
    {
        // A negative Count makes WriteVarInt32 throw.
        BinaryExtensions.WriteVarInt32(writer, Count());
    }
    public static ChunkCountPart ReadFrom(System.IO.BinaryReader reader)
    {
        ChunkCountPart part = new ChunkCountPart();
        part.SetCount(reader.ReadVarInt32());
        return part;
    }
}
