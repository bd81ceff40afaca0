using System;
using System.IO;
using Microsoft.Geospatial;

/// <summary>
/// Header of a coverage quadtree: the prefix tile the tree hangs from, the level range and the encoding.
/// Encoded in 48 bytes.
/// </summary>
internal class TileHeader
{
    internal const int EncodedLength = 48;

    private TileId tile;
    private byte minLength;
    private byte maxLength;
    private EncodingMode flags;

    public static TileHeader Create(TileId prefix, byte minLength, byte maxLength, EncodingMode flags)
    {
        var header = new TileHeader();
        header.SetTile(prefix);
        header.SetMinLength(minLength);
        header.SetMaxLength(maxLength);
        header.flags = flags;
        return header;
    }

    public static TileHeader Read(BinaryReader reader)
    {
        var header = new TileHeader();
        header.tile.Read(reader);
        header.minLength = reader.ReadByte();
        header.maxLength = reader.ReadByte();
        header.flags = (EncodingMode)reader.ReadByte();
        reader.ReadBytes(EncodedLength - 11);
        return header;
    }

    public void Write(BinaryWriter writer)
    {
        tile.Write(writer);
        writer.Write(minLength);
        writer.Write(maxLength);
        writer.Write((byte)flags);
        writer.Write(new byte[EncodedLength - 11]);
    }

    public TileId Tile()
    {
        return tile;
    }

    public void SetTile(TileId value)
    {
        tile = value;
    }

    public byte MinLength()
    {
        return minLength;
    }

    public void SetMinLength(byte value)
    {
        minLength = value;
    }

    public byte MaxLength()
    {
        return maxLength;
    }

    public void SetMaxLength(byte value)
    {
        maxLength = value;
    }

    /// <summary>
    /// Number of quadkey digits of the prefix tile.
    /// </summary>
    public byte KeyLength()
    {
        return (byte)TileIds.GetTileLevelOfDetail(tile.Value);
    }

    public EncodingMode Flags()
    {
        return flags;
    }

    public bool MatchesKeyPrefix(string quadKey)
    {
        return quadKey.StartsWith(tile.ToKey(), StringComparison.Ordinal);
    }
}
