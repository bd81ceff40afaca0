using System;

/// <summary>
/// Decodes the sample block of an elevation tile: u16 width, u16 height, then the samples (little-endian)
/// as a tagged payload of <see cref="PayloadDecoder"/> (LZMA, Zstandard or stored).
/// </summary>
internal sealed partial class BlockDecoder
{
    private readonly ChunkOptions options;

    public BlockDecoder(ChunkOptions options)
    {
        this.options = options;
    }

    public ushort[] DecompressUInt16(byte[] data, out int width, out int height, int offset)
    {
        byte[] block = DecompressBlock(data, out width, out height, offset);
        ushort[] samples = new ushort[width * height];
        Buffer.BlockCopy(block, 0, samples, 0, samples.Length * sizeof(ushort));
        return samples;
    }

    public float[] DecompressFloat(byte[] data, out int width, out int height, int offset)
    {
        byte[] block = DecompressBlock(data, out width, out height, offset);
        float[] samples = new float[width * height];
        Buffer.BlockCopy(block, 0, samples, 0, samples.Length * sizeof(float));
        return samples;
    }

    private byte[] DecompressBlock(byte[] data, out int width, out int height, int offset)
    {
        width = BitConverter.ToUInt16(data, offset);
        height = BitConverter.ToUInt16(data, offset + 2);
        return PayloadDecoder.DecodeWithMethod(data, offset + 4, data.Length - (offset + 4), options, out CompressionMethod method);
    }
}
