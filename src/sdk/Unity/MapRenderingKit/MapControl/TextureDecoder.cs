using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Reads the block-compressed texture of a model frame: a 16-byte header in the PKM layout (magic "PKM ", version,
/// format, padded width and height, original width and height; big-endian) followed by the 4x4 blocks, row by row.
/// </summary>
internal sealed class TextureDecoder
{
    /// <summary> Format of DXT1 (BC1) blocks. </summary>
    public const ushort FormatDxt1 = 0;

    private const int HeaderLength = 16;

    private TextureHeader header;
    private byte[] data;

    public void Load(byte[] body)
    {
        if (body == null || body.Length < HeaderLength)
        {
            throw new InvalidDataException("Texture is shorter than its header.");
        }

        header = new TextureHeader(Encoding.ASCII.GetString(body, 0, 4), ReadUInt16(body, 6), ReadUInt16(body, 8), ReadUInt16(body, 10));
        data = body;
    }

    public TextureHeader GetHeader()
    {
        return header;
    }

    /// <summary> Bytes of one 4x4 block of the format, 0 for a format this decoder does not know. </summary>
    public static uint GetBlockSize(ushort format)
    {
        return format == FormatDxt1 ? 8u : 0u;
    }

    /// <summary> Copies the block rows to native memory, each row at <paramref name="rowPitch"/> bytes after the last, starting at <paramref name="offset"/>. </summary>
    public void CopyToPointer(IntPtr destination, int size, uint rowPitch, uint offset)
    {
        var buffer = new byte[size];
        CopyToArray(buffer, 0, rowPitch, offset);
        Marshal.Copy(buffer, 0, destination, size);
    }

    /// <summary> Copies the block rows to an array, each row at <paramref name="rowPitch"/> bytes after the last, starting at <paramref name="index"/> + <paramref name="offset"/>. </summary>
    public void CopyToArray(byte[] destination, int index, uint rowPitch, uint offset)
    {
        int sourcePitch = (int)(header.Width / 4 * GetBlockSize(header.Format));
        for (int row = 0; row < header.Height / 4; row++)
        {
            int target = index + (int)offset + row * (int)rowPitch;
            int count = Math.Min(sourcePitch, destination.Length - target);
            if (count <= 0)
            {
                break;
            }

            Buffer.BlockCopy(data, HeaderLength + row * sourcePitch, destination, target, count);
        }
    }

    private static ushort ReadUInt16(byte[] bytes, int index)
    {
        return (ushort)(bytes[index] << 8 | bytes[index + 1]);
    }

    internal sealed class TextureHeader
    {
        public TextureHeader(string magic, ushort format, uint width, uint height)
        {
            Magic = magic;
            Format = format;
            Width = width;
            Height = height;
        }

        public string Magic { get; }

        public ushort Format { get; }

        public uint Width { get; }

        public uint Height { get; }
    }
}
