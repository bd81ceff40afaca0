/*
 * Provides the columnar entry types behind the index and chunk header blocks, the varint helpers
 * used by the messages in this layer, and a lazily loaded schema. Each entry keeps one list per
 * field: Add appends to all of them together and bumps EntryCount. WriteTo emits a marker byte,
 * the count and then each column. ReadEntry decodes columns by matching field labels from the
 * SchemaModel table of the same name and skips unknown fields by their size prefix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Maps.Unity;


/// <summary>
/// Columns ChunkIds and DataVersions hold one value per entry and are kept index-aligned by Add.
/// </summary>
internal class DataIndexEntry : MessageBase
{
    public override int ComputeSize()
    {
        // Size estimate of 12 bytes plus 4 per stored int; e.g. 3 chunk ids and 3 versions give 12
        // + 12 + 12 = 36.
        int result12 = 12;
        if (ChunkIds != null)
        {
            result12 += ChunkIds.Count * 4;
        }
        if (DataVersions != null)
        {
            result12 += DataVersions.Count * 4;
        }
        return result12;
    }


    internal static DataIndexEntry ReadEntry(SchemaStreamReader reader, SchemaModel schema)
    {
        ModelTable table = schema.FindByName("DataIndexEntry");
        DataIndexEntry result = new DataIndexEntry();
        // When the schema table has child tables, a delta byte array and one size-prefixed blob
        // per child come before the fields; all of them are read and discarded so the stream
        // reaches the first field.
        if (table.HasChildTables())
        {
            reader.ReadDeltaByteArray();
            foreach (ModelTable child in table.GetChildren())
            {
                int childSize = reader.ReadVarUInt();
                reader.SkipBytes(childSize);
            }
        }
        foreach (ModelField field in table.GetFields())
        {
            // Every field carries a size prefix. Known labels are decoded by their type and the
            // size is not used; unknown labels are skipped by exactly that size.
            int fieldSize = reader.ReadVarUInt();
            switch (field.GetLabel())
            {
                case "ChunkId":
                    result.ChunkIds = reader.ReadDeltaInt32Array();
                    break;
                case "DataVersion":
                    result.DataVersions = reader.ReadDeltaInt32Array();
                    break;
                default:
                    reader.SkipBytes(fieldSize);
                    break;
            }
        }
        return result;
    }


    public void WriteTo(Stream output)
    {
        // Leading marker byte, followed by the entry count and then the columns.
        output.WriteByte((byte)1);

        PrimitiveArrayWriter writer = new PrimitiveArrayWriter(output);
        writer.WriteVarInt(EntryCount);
        RegisterWriters(writer);
    }

    internal int EntryCount;
    internal IList<int> ChunkIds;
    internal IList<int> DataVersions;

    /// <summary>
    /// Outer length lists whose last element Add increments once per entry; set only through
    /// Create.
    /// </summary>
    private IList<int>[] lengthsToUpdate;

    internal void RegisterWriters(PrimitiveArrayWriter writer)
    {
        // ReadEntry consumes fields in the schema table's order, so the order of columns written
        // here has to agree with it.
        writer.WriteNested(WriteChunkIds);
        writer.WriteNested(WriteDataVersions);
    }


    internal static DataIndexEntry Create(params IList<int>[] lengthToUpdate)
    {
        return new DataIndexEntry()
        {
            lengthsToUpdate = lengthToUpdate,
            ChunkIds = new List<int>(),
            DataVersions = new List<int>(),

        };
    }


    /// <summary>
    /// Increments the last element of each list given to Create, then appends to every column; e.g.
    /// a list [2, 0] becomes [2, 1] after one Add. Each such list must be non-empty, or indexing at
    /// Count - 1 throws.
    /// </summary>
    public void Add(int chunkId, int dataVersion)
    {
        foreach (IList<int> lengthList in lengthsToUpdate)
        {
            lengthList[lengthList.Count - 1]++;
        }
        EntryCount++;


        ChunkIds.Add(chunkId);
        DataVersions.Add(dataVersion);
    }


    public void Finish()
    {
        new PrefixSplitter();

    }


    private void WriteChunkIds(PrimitiveArrayWriter writer)
    {
        writer.WriteInt32Sequence(ChunkIds);
    }


    private void WriteDataVersions(PrimitiveArrayWriter writer)
    {
        writer.WriteInt32Sequence(DataVersions);
    }


}


/// <summary>
/// Follows the DataIndexEntry pattern with three columns: GridIds, Sizes and the 16-bit SchemaIds.
/// </summary>
internal class FullChunkHeaderEntry : MessageBase
{
    public override int ComputeSize()
    {
        // 12 bytes plus 4 per int and 2 per short; e.g. 3 entries give 12 + 12 + 12 + 6 = 42.
        int result12 = 12;
        if (GridIds != null)
        {
            result12 += GridIds.Count * 4;
        }
        if (Sizes != null)
        {
            result12 += Sizes.Count * 4;
        }
        if (SchemaIds != null)
        {
            result12 += SchemaIds.Count * 2;
        }
        return result12;
    }


    internal static FullChunkHeaderEntry ReadEntry(SchemaStreamReader reader, SchemaModel schema)
    {
        ModelTable table = schema.FindByName("FullChunkHeaderEntry");
        FullChunkHeaderEntry result = new FullChunkHeaderEntry();
        if (table.HasChildTables())
        {
            reader.ReadDeltaByteArray();
            foreach (ModelTable child in table.GetChildren())
            {
                int childSize = reader.ReadVarUInt();
                reader.SkipBytes(childSize);
            }
        }
        foreach (ModelField field in table.GetFields())
        {
            int fieldSize = reader.ReadVarUInt();
            switch (field.GetLabel())
            {
                case "GridId":
                    result.GridIds = reader.ReadDeltaInt32Array();
                    break;
                case "Size":
                    result.Sizes = reader.ReadDeltaInt32Array();
                    break;
                case "SchemaId":
                    // SchemaId uses the 16-bit delta decoder, matching WriteInt16Sequence on the
                    // write side.
                    result.SchemaIds = reader.ReadDeltaInt16Array();
                    break;
                default:
                    reader.SkipBytes(fieldSize);
                    break;
            }
        }
        return result;
    }


    public void WriteTo(Stream output)
    {
        // Marker byte that FullChunkHeaderList.FromBytes and FromStream read and discard.
        output.WriteByte((byte)1);

        PrimitiveArrayWriter writer = new PrimitiveArrayWriter(output);
        writer.WriteVarInt(EntryCount);
        RegisterWriters(writer);
    }

    internal int EntryCount;
    internal IList<int> GridIds;
    internal IList<int> Sizes;
    internal IList<short> SchemaIds;

    private IList<int>[] lengthsToUpdate;

    internal void RegisterWriters(PrimitiveArrayWriter writer)
    {
        writer.WriteNested(WriteGridIds);
        writer.WriteNested(WriteSizes);
        writer.WriteNested(WriteSchemaIds);
    }


    internal static FullChunkHeaderEntry Create(params IList<int>[] lengthToUpdate)
    {
        return new FullChunkHeaderEntry()
        {
            lengthsToUpdate = lengthToUpdate,
            GridIds = new List<int>(),
            Sizes = new List<int>(),
            SchemaIds = new List<short>(),
        };
    }


    /// <summary>
    /// Appends one row to all three columns, so a row index picks matching values; the length lists
    /// are updated as in DataIndexEntry.Add.
    /// </summary>
    public void Add(int gridId, int size, short schemaId)
    {
        foreach (IList<int> lengthList in lengthsToUpdate)
        {
            lengthList[lengthList.Count - 1]++;
        }
        EntryCount++;

        GridIds.Add(gridId);
        Sizes.Add(size);
        SchemaIds.Add(schemaId);
    }


    public void Finish()
    {
        new PrefixSplitter();
    }


    private void WriteGridIds(PrimitiveArrayWriter writer)
    {
        writer.WriteInt32Sequence(GridIds);
    }


    private void WriteSizes(PrimitiveArrayWriter writer)
    {
        writer.WriteInt32Sequence(Sizes);
    }


    private void WriteSchemaIds(PrimitiveArrayWriter writer)
    {
        writer.WriteInt16Sequence(SchemaIds);
    }


}

/// <summary>
/// Varint encoding uses 7 value bits per byte, lowest group first, with the high bit set on every
/// byte except the last.
/// </summary>
internal static class BinaryExtensions
{

    public static void WriteInt16(this BinaryWriter writer, short value)
    {
        // Casts through ushort, so a negative short is written as its 16-bit two's complement;
        // e.g. -1 becomes 65535 (three bytes), and ReadVarInt16 casts it back to -1.
        WriteVarInt32(writer, (ushort)value);
    }


    public static void WriteVarInt32(this BinaryWriter writer, int value)
    {
        // Negative ints are refused rather than encoded.
        if (value < 0)
        {
            throw new ArgumentException(StringDecoder.Decode(new byte[] { 1, 81, 50, 70, 117, 73, 71, 57, 117, 98, 72, 107, 103, 99, 51, 86, 119, 99, 71, 57, 121, 100, 67, 66, 119, 98, 51, 78, 112, 100, 71, 108, 50, 90, 83, 66, 117, 100, 87, 49, 105, 90, 88, 74, 122 }), "value");
        }

        WriteVarUInt32(writer, (uint)value);
    }


    public static void WriteVarUInt32(this BinaryWriter writer, uint value)
    {


        if (writer == null)
        {
            throw new ArgumentNullException("w");
        }

        uint remaining = value;

        // E.g. 300: the first byte is 300 | 0x80 cut to 0xAC, remaining becomes 2, and then 0x02
        // is written, giving AC 02.
        while (remaining >= 128)
        {
            writer.Write((byte)(remaining | 0x80));
            remaining >>= 7;
        }

        writer.Write((byte)remaining);
    }


    public static int ReadVarInt32(this BinaryReader reader)
    {

        if (reader == null)
        {
            throw new ArgumentNullException("r");
        }

        int result = 0;
        int shift = 0;
        byte current;

        do
        {
            // At most five bytes (shifts 0 to 28) are accepted; a sixth continuation byte throws.
            if (shift >= 35)
            {
                throw new ArgumentException(StringDecoder.Decode(new byte[] { 1, 83, 87, 53, 50, 89, 87, 120, 112, 90, 67, 66, 105, 97, 87, 52, 51, 90, 87, 53, 106, 98, 50, 82, 108, 90, 67, 66, 112, 98, 110, 81, 117, 73, 69, 49, 118, 99, 109, 85, 103, 100, 71, 104, 104, 98, 105, 65, 49, 73, 71, 74, 53, 100, 71, 86, 122 }));
            }

            current = reader.ReadByte();
            // Reading AC 02 gives 0x2C | (2 << 7) = 44 + 256 = 300.
            result |= (current & 127) << shift;
            shift += 7;
        }
        while ((current & 128) != 0);

        return result;
    }


    public static short ReadVarInt16(this BinaryReader reader)
    {
        return (short)ReadVarUInt16(reader);
    }


    public static ushort ReadVarUInt16(this BinaryReader reader)
    {

        if (reader == null)
        {
            throw new ArgumentNullException("r");
        }


        ushort result = 0;
        int shift = 0;
        byte current;
        do
        {
            // At most three bytes (shifts 0, 7 and 14) are accepted; bits above 16 are dropped by
            // the ushort cast.
            if (shift >= 21)
            {
                throw new ArgumentException(StringDecoder.Decode(new byte[] { 1, 83, 87, 53, 50, 89, 87, 120, 112, 90, 67, 66, 105, 97, 87, 52, 51, 90, 87, 53, 106, 98, 50, 82, 108, 90, 67, 66, 112, 98, 110, 81, 117, 73, 69, 49, 118, 99, 109, 85, 103, 100, 71, 104, 104, 98, 105, 65, 49, 73, 71, 74, 53, 100, 71, 86, 122 }));
            }
            current = reader.ReadByte();
            result |= (ushort)((current & 127) << shift);
            shift += 7;
        }
        while ((current & 0x80) != 0);
        return result;
    }

    /// <summary>
    /// A thread-safe Lazy parses the schema once from the embedded bytes on the first GetSchema
    /// call, passing the assembly of FullChunkHeaderList to LoadSchema.
    /// </summary>
    private static readonly Lazy<SchemaModel> schema =
        new Lazy<SchemaModel>(() =>
        {
            Assembly assembly = typeof(FullChunkHeaderList).GetTypeInfo().Assembly;
            using (MemoryStream resourceText = new MemoryStream(EmbeddedDataBlob.GetEmbeddedBytes))
            {
                return SchemaModel.LoadSchema(resourceText, assembly);
            }
        }, true);

    public static SchemaModel GetSchema()
    {
        return schema.Value;
    }

}

/// <summary>
/// Exception type with the three standard constructors.
/// </summary>
internal class ProtocolException : Exception
{
    public ProtocolException()
    {
    }


    public ProtocolException(string message)
        : base(message)
    {

    }


    public ProtocolException(string message, Exception innerException)
    : base(message, innerException)
    {


    }


}
