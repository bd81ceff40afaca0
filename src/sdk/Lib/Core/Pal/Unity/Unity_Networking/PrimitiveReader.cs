using System.IO;

/// <summary>
/// Reads little-endian integers of a tile record.
/// </summary>
internal static class PrimitiveReader
{
    public static ushort ReadUInt16(BinaryReader reader)
    {
        return reader.ReadUInt16();
    }

    public static uint ReadUInt32(BinaryReader reader)
    {
        return reader.ReadUInt32();
    }
}
