/// <summary>
/// The 16-bit height block of DEM format 4: the same JPEG XR codestream as a heightmap (KMV) tile.
/// </summary>
internal sealed partial class BlockDecoder
{
    /// <summary>
    /// Decodes the codestream at the offset; the size comes from its image header.
    /// </summary>
    public unsafe short[] DecompressByte(byte[] data, out int width, out int height, int offset)
    {
        var decoder = new FrameDecoder();
        short[] samples;
        fixed (byte* bytes = data)
        {
            samples = decoder.DecodeFrame(bytes, data.Length, offset);
        }
        width = (int)decoder.Width;
        height = (int)decoder.Height;
        return samples;
    }
}
