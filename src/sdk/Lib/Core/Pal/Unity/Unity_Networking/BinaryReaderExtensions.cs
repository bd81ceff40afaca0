/*
 * Reads a tile record header from a binary stream as fixed-width fields in a fixed order, and
 * defines the types that hold the result. ReadRecordHeader reads each field in turn and calls
 * ReadExtent four times for the nested extents. Each extent is two geo points followed by a 16-bit
 * scale. Because nothing in the data marks field boundaries, the order of the reads is the layout
 * of the record.
 */
using System.IO;

/// <summary>
/// Reads tile record data from a <see cref="BinaryReader"/>.
/// </summary>
internal static class BinaryReaderExtensions
{
    /// <summary>
    /// Signature value of a tile record stream.
    /// </summary>
    public const ushort Signature = 18552;
    /// <summary>
    /// Reads an <see cref="Extent"/> from a <see cref="BinaryReader"/>.
    /// </summary>
    public static Extent ReadExtent(this BinaryReader binaryReader)
    {
        // Object initializer members are evaluated in the order written, so Min is read first,
        // then Max, then Scale; reordering them would read the wrong bytes into each member.
        return new Extent
        {
            Min = DoubleReader.ReadGeoPoint(binaryReader),
            Max = DoubleReader.ReadGeoPoint(binaryReader),
            Scale = PrimitiveReader.ReadUInt16(binaryReader)
        };
    }
    /// <summary>
    /// Reads a <see cref="RecordHeader"/> from a <see cref="BinaryReader"/>.
    /// </summary>
    public static RecordHeader ReadRecordHeader(this BinaryReader binaryReader)
    {
        // The order of the assignments below is the on-stream order; moving or removing one read
        // shifts every later field.
        RecordHeader recordHeader = new RecordHeader();
        recordHeader.Width = PrimitiveReader.ReadUInt16(binaryReader);
        recordHeader.Height = PrimitiveReader.ReadUInt16(binaryReader);
        recordHeader.Depth = PrimitiveReader.ReadUInt16(binaryReader);
        recordHeader.Flags = PrimitiveReader.ReadUInt32(binaryReader);
        recordHeader.Columns = PrimitiveReader.ReadUInt16(binaryReader);
        recordHeader.Rows = PrimitiveReader.ReadUInt16(binaryReader);
        recordHeader.Layers = PrimitiveReader.ReadUInt16(binaryReader);
        // Format and Channels are single unsigned bytes read straight from the reader.
        recordHeader.Format = binaryReader.ReadByte();
        recordHeader.Channels = binaryReader.ReadByte();
        // The signed byte is cast to TileFormat without a range check, so a byte outside -1..10 is
        // kept as an undeclared enum value.
        recordHeader.Kind = (TileFormat)binaryReader.ReadSByte();
        recordHeader.Stride = PrimitiveReader.ReadUInt16(binaryReader);
        recordHeader.Offset = PrimitiveReader.ReadUInt32(binaryReader);
        recordHeader.Length = PrimitiveReader.ReadUInt32(binaryReader);
        recordHeader.Checksum = PrimitiveReader.ReadUInt32(binaryReader);
        // The four extents follow one another, each consuming two geo points and a 16-bit scale
        // through ReadExtent.
        recordHeader.MinExtent = ReadExtent(binaryReader);
        recordHeader.MaxExtent = ReadExtent(binaryReader);
        recordHeader.ClipExtent = ReadExtent(binaryReader);
        recordHeader.PaddingExtent = ReadExtent(binaryReader);
        recordHeader.Reserved = PrimitiveReader.ReadUInt16(binaryReader);
        recordHeader.Origin = DoubleReader.ReadGeoPoint(binaryReader);
        // Indices always ends up holding exactly one element, read as a single 32-bit value.
        recordHeader.Indices = new[]{PrimitiveReader.ReadUInt32(binaryReader)};
        return recordHeader;
    }
    /// <summary>
    /// Header data of a tile record.
    /// </summary>
    public class RecordHeader
    {
        public ushort Width;
        public ushort Height;
        public ushort Depth;
        public uint Flags;
        public ushort Columns;
        public ushort Rows;
        public ushort Layers;
        public byte Format;
        public byte Channels;
        public TileFormat Kind;
        public ushort Stride;
        public uint Offset;
        public uint Length;
        public uint Checksum;
        public Extent MinExtent;
        public Extent MaxExtent;
        public Extent ClipExtent;
        public Extent PaddingExtent;
        public ushort Reserved;
        public GeoPoint Origin;
        public uint[] Indices;
    }
    /// <summary>
    /// A pair of points with a scale.
    /// </summary>
    public struct Extent
    {
        public GeoPoint Min;
        public GeoPoint Max;
        public ushort Scale;
    }
    public enum TileFormat : sbyte
    {
        /// <summary>
        /// Unset uses -1, which needs the signed sbyte base type that ReadSByte supplies.
        /// </summary>
        Unset = -1,
        Zero = 0,
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4,
        Fifth = 5,
        Sixth = 6,
        Seventh = 7,
        Eighth = 8,
        Ninth = 9,
        Tenth = 10,
        /// <summary>
        /// TenthAlias has the same value as Tenth, so the two cannot be told apart once a byte is
        /// cast.
        /// </summary>
        TenthAlias = 10,
    }
}
