internal static class ArchiveReader
{
    public const int ArchiveMaxSize = 50000000;
    public static readonly byte[] LzmaProperties = new byte[] { 93, 0, 0, 2, 0 };
    public static System.Collections.Generic.Dictionary<string, byte[]> ReadDictionary(byte[] data)
    {
        using (System.IO.BinaryReader reader = new System.IO.BinaryReader(new System.IO.MemoryStream(data)))
        {
            return ReadEntries(reader);
        }
    }
    public static System.Collections.Generic.Dictionary<string, byte[]> ReadEntries(System.IO.BinaryReader reader)
    {
        if (reader == null)
        {
            throw new System.ArgumentNullException("reader");
        }
        System.Collections.Generic.Dictionary<string, byte[]> entries = new System.Collections.Generic.Dictionary<string, byte[]>(System.StringComparer.Ordinal);
        int count = reader.ReadInt32();
        if (count < 0)
        {
            throw new System.IO.InvalidDataException(System.String.Format(System.Globalization.CultureInfo.InvariantCulture, "Invalid archive entry count {0}", count));
        }
        System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
        System.Collections.Generic.List<int> lengths = new System.Collections.Generic.List<int>();
        for (int index = 0; index < count; index++)
        {
            string name = reader.ReadString();
            int length = reader.ReadInt32();
            if (length < 0 || length > ArchiveMaxSize)
            {
                throw new System.IO.InvalidDataException(System.String.Format(System.Globalization.CultureInfo.InvariantCulture, "Invalid archive entry length {0}", length));
            }
            names.Add(name);
            lengths.Add(length);
        }
        for (int index = 0; index < count; index++)
        {
            byte[] content = reader.ReadBytes(lengths[index]);
            entries.Add(names[index], content);
        }
        return entries;
    }
    public static byte[] DecompressArchive(byte[] data)
    {
        if (data == null)
        {
            throw new System.ArgumentNullException("data");
        }
        if ((data[0] & 128) != 0)
        {
            int headerLength = VarIntDecoder.ReadVarInt(data, 0, out uint size);
            if (size == 0)
            {
                return System.Array.Empty<byte>();
            }
            if (size > 50000000)
            {
                throw new System.IO.InvalidDataException(System.String.Format(System.Globalization.CultureInfo.InvariantCulture, StringDecoder.Decode(new byte[] { 1, 86, 72, 74, 53, 97, 87, 53, 110, 73, 72, 82, 118, 73, 71, 82, 108, 89, 50, 57, 116, 99, 72, 74, 108, 99, 51, 77, 103, 101, 122, 66, 57, 73, 71, 74, 53, 100, 71, 86, 122, 73, 72, 100, 111, 97, 87, 78, 111, 73, 71, 108, 122, 73, 71, 104, 112, 90, 50, 104, 108, 99, 105, 66, 48, 97, 71, 70, 117, 73, 69, 49, 104, 101, 70, 78, 108, 100, 109, 86, 117, 87, 109, 108, 119, 82, 71, 86, 106, 98, 50, 49, 119, 99, 109, 86, 122, 99, 50, 108, 118, 98, 108, 78, 112, 101, 109, 85, 103, 98, 50, 89, 103, 101, 122, 70, 57 }), size, 50000000));
            }
            using (System.IO.MemoryStream output = new System.IO.MemoryStream(new byte[(int)size]))
            {
                byte[] payload = new byte[data.Length - headerLength];
                System.Array.Copy(data, headerLength, payload, 0, data.Length - headerLength);
                using (System.IO.MemoryStream input = new System.IO.MemoryStream(payload))
                {
                    LzmaDecoder decoder = new LzmaDecoder();
                    decoder.SetDecoderProperties(LzmaProperties);
                    decoder.Code(input, output, payload.Length, size, null);
                    return output.ToArray();
                }
            }
        }
        throw new System.NotImplementedException(StringDecoder.Decode(new byte[] { 1, 81, 51, 86, 121, 99, 109, 86, 117, 100, 71, 120, 53, 73, 71, 78, 104, 98, 105, 66, 118, 98, 109, 120, 53, 73, 71, 82, 108, 89, 50, 57, 107, 90, 83, 66, 118, 99, 72, 82, 112, 98, 87, 108, 54, 90, 87, 81, 103, 82, 51, 74, 112, 90, 67, 66, 109, 98, 51, 74, 116, 89, 88, 81, 61 }));
    }
}
internal static class VarIntDecoder
{
    public static int ReadVarInt(byte[] data, int offset, out uint value)
    {
        int position = offset;
        value = (uint)(data[position] & 63);
        byte current = data[position];
        if ((current & 64) != 0)
        {
            int shift = 6;
            do
            {
                position++;
                if (shift >= 35)
                {
                    throw new System.ArgumentException(StringDecoder.Decode(new byte[] { 1, 97, 87, 53, 50, 89, 87, 120, 112, 90, 67, 66, 105, 97, 87, 52, 51, 90, 87, 53, 106, 98, 50, 82, 108, 90, 67, 66, 49, 97, 87, 53, 48, 76, 105, 66, 78, 98, 51, 74, 108, 73, 72, 82, 111, 89, 87, 52, 103, 78, 83, 66, 105, 101, 88, 82, 108, 99, 119, 61, 61 }));
                }
                current = data[position];
                value |= (uint)((current & 127) << shift);
                shift += 7;
            } while ((current & 128) != 0);
        }
        return (position - offset) + 1;
    }
}
internal static class PayloadDecoder
{
    public const int PayloadMaxLength = 50000000;
    public static byte[] Decode(byte[] data, ChunkOptions options)
    {
        if (data == null)
        {
            throw new System.ArgumentNullException("data");
        }
        return DecodeWithMethod(data, 0, data.Length, options, out CompressionMethod method);
    }
    public static byte[] DecodeWithMethod(byte[] data, int offset, int count, ChunkOptions options, out CompressionMethod method)
    {
        if (data == null)
        {
            throw new System.ArgumentNullException("data");
        }
        byte header = data[offset];
        if ((header & 128) != 0)
        {
            method = CompressionMethod.Lzma;
            return DecodeLzma(data, offset);
        }
        else if (header == 4)
        {
            method = CompressionMethod.Streamed;
            using (TimingScope scope = TelemetryHub.StartScope(StringDecoder.Decode(new byte[] { 1, 84, 48, 82, 87, 85, 121, 49, 97, 99, 51, 82, 107, 82, 71, 86, 106, 98, 50, 49, 119, 99, 109, 86, 122, 99, 119, 61, 61 })))
            using (DecodeStream stream = new DecodeStream(new DecoderOptions(options)))
            {
                using (NativeBuffer decoded = stream.Decode(new System.ArraySegment<byte>(data, offset + 1, data.Length - (offset + 1))))
                {
                    return decoded.ToArray();
                }
            }
        }
        else if (header == 2)
        {
            method = CompressionMethod.Uncompressed;
            byte[] copy = new byte[count - 1];
            System.Buffer.BlockCopy(data, offset + 1, copy, 0, copy.Length);
            return copy;
        }
        else
        {
            throw new System.InvalidOperationException(System.String.Format(System.Globalization.CultureInfo.InvariantCulture, StringDecoder.Decode(new byte[] { 1, 82, 71, 57, 117, 100, 67, 66, 114, 98, 109, 57, 51, 73, 71, 104, 118, 100, 121, 66, 48, 98, 121, 66, 107, 90, 87, 78, 118, 98, 88, 66, 121, 90, 88, 78, 122, 73, 71, 69, 103, 89, 110, 108, 48, 90, 83, 66, 104, 99, 110, 74, 104, 101, 83, 66, 51, 97, 88, 82, 111, 73, 71, 69, 103, 97, 71, 86, 104, 90, 71, 86, 121, 73, 71, 74, 53, 100, 71, 85, 103, 100, 109, 70, 115, 100, 87, 85, 103, 98, 50, 89, 103, 101, 122, 66, 57 }), header));
        }
    }
    public static byte[] DecodeLzma(byte[] data, int offset)
    {
        if (data == null)
        {
            throw new System.ArgumentNullException("data");
        }
        if ((data[offset] & 128) != 0)
        {
            int headerLength = VarIntDecoder.ReadVarInt(data, offset, out uint size);
            if (size == 0)
            {
                return System.Array.Empty<byte>();
            }
            if (size > PayloadMaxLimit)
            {
                throw new System.IO.InvalidDataException(System.String.Format(System.Globalization.CultureInfo.InvariantCulture, StringDecoder.Decode(new byte[] { 1, 86, 72, 74, 53, 97, 87, 53, 110, 73, 72, 82, 118, 73, 71, 82, 108, 89, 50, 57, 116, 99, 72, 74, 108, 99, 51, 77, 103, 101, 122, 66, 57, 73, 71, 74, 53, 100, 71, 86, 122, 73, 72, 100, 111, 97, 87, 78, 111, 73, 71, 108, 122, 73, 71, 104, 112, 90, 50, 104, 108, 99, 105, 66, 48, 97, 71, 70, 117, 73, 69, 49, 104, 101, 70, 78, 108, 100, 109, 86, 117, 87, 109, 108, 119, 82, 71, 86, 106, 98, 50, 49, 119, 99, 109, 86, 122, 99, 50, 108, 118, 98, 108, 78, 112, 101, 109, 85, 103, 98, 50, 89, 103, 101, 122, 70, 57 }), size, PayloadMaxLimit));
            }
            using (System.IO.MemoryStream output = new System.IO.MemoryStream(new byte[(int)size]))
            {
                byte[] payload = new byte[data.Length - (offset + headerLength)];
                System.Array.Copy(data, offset + headerLength, payload, 0, payload.Length);
                using (System.IO.MemoryStream input = new System.IO.MemoryStream(payload))
                {
                    LzmaDecoder decoder = new LzmaDecoder();
                    decoder.SetDecoderProperties(LzmaDecoderProperties);
                    decoder.Code(input, output, payload.Length, size, null);
                    return output.ToArray();
                }
            }
        }
        throw new System.NotImplementedException(StringDecoder.Decode(new byte[] { 1, 81, 51, 86, 121, 99, 109, 86, 117, 100, 71, 120, 53, 73, 71, 78, 104, 98, 105, 66, 118, 98, 109, 120, 53, 73, 71, 82, 108, 89, 50, 57, 107, 90, 83, 66, 118, 99, 72, 82, 112, 98, 87, 108, 54, 90, 87, 81, 103, 82, 51, 74, 112, 90, 67, 66, 109, 98, 51, 74, 116, 89, 88, 81, 61 }));
    }
    public static readonly int PayloadMaxLimit = 50000000;
    public static readonly byte[] LzmaDecoderProperties = new byte[] { 93, 0, 0, 2, 0 };
}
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
