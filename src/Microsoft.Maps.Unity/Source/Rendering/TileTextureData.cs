/*
 * Describes one tile texture's pixel data: its format, dimensions, mip count and byte size. The
 * data comes either from a native buffer (first constructor) or from a managed byte array
 * (second). TileTextureFactory loads from whichever source is set, and ReleaseSource frees the
 * native buffer once it is no longer needed.
 */
using UnityEngine;

internal struct TileTextureData : System.IEquatable<TileTextureData>
{
    public readonly TextureFormat Format;
    public readonly byte[] RawData;
    public readonly NativeBuffer Source;
    public readonly int Width;
    public readonly int Height;
    public readonly int MipLevels;
    /// <summary>
    /// This is the only field that is not readonly, so it can change after construction; Equals
    /// ignores it.
    /// </summary>
    public int ByteSize;

    public TileTextureData(TileLayerKey color)
    {
        // The format comes from the key's style through GetTextureFormat. RawData stays null, so
        // consumers load from Source.
        Format = GetTextureFormat(color.Style);
        Source = color.Source;
        RawData = null;
        Width = color.Column;
        Height = color.Row;
        MipLevels = color.Level;
        ByteSize = color.Source.GetSize();
    }

    public TileTextureData(TextureFormat colorFormat, byte[] colorData, int colorWidth, int colorHeight, int colorMipLevels)
    {
        Format = colorFormat;
        Source = null;
        RawData = colorData;
        Width = colorWidth;
        Height = colorHeight;
        MipLevels = colorMipLevels;
        ByteSize = colorData.Length;
    }

    public void ReleaseSource()
    {
        // Does nothing for array-backed data, where Source is null.
        Source?.Dispose();
    }

    public static bool operator==(TileTextureData a, TileTextureData b)
    {
        return a.Equals(b);
    }

    public static bool operator!=(TileTextureData a, TileTextureData b)
    {
        return !a.Equals(b);
    }

    public override bool Equals(object obj)
    {
        if (obj is TileTextureData o)
        {
            return Equals(o);
        }
        return false;
    }

    public bool Equals(TileTextureData other)
    {
        // RawData and Source are compared by reference, so identical bytes held in different
        // arrays compare unequal.
        return Format == other.Format && RawData == other.RawData && (object)Source == (object)other.Source && Width == other.Width && Height == other.Height && MipLevels == other.MipLevels;
    }

    public override int GetHashCode()
        => base.GetHashCode();

    private static TextureFormat GetTextureFormat(MeshEncoding format)
    {
        switch (format)
        {
            case MeshEncoding.Dxt1:
                return TextureFormat.DXT1;
            case MeshEncoding.Etc1:
                return TextureFormat.ETC_RGB4;
            case MeshEncoding.RFloat:
                return TextureFormat.RFloat;
            case MeshEncoding.Rgb24:
                return TextureFormat.RGB24;
            case MeshEncoding.Rgb565:
                return TextureFormat.RGB565;
            case MeshEncoding.Pvrtc:
                return TextureFormat.PVRTC_RGB4;
            case MeshEncoding.Astc:
                return TextureFormat.ASTC_4x4;
            default:
                // Any encoding not listed falls back to uncompressed RGBA32.
                return TextureFormat.RGBA32;
        }
    }
}
