using System.IO;

/// <summary>
/// Checks of block-compressed textures.
/// </summary>
internal static class TextureUtils
{
    /// <summary> Throws unless the header is a PKM header of a known format whose sizes are whole blocks. </summary>
    public static void ValidateHeader(TextureDecoder.TextureHeader header)
    {
        if (header.Magic != "PKM " || TextureDecoder.GetBlockSize(header.Format) == 0 ||
            header.Width == 0 || header.Height == 0 || header.Width % 4 != 0 || header.Height % 4 != 0)
        {
            throw new InvalidDataException("Unsupported texture header.");
        }
    }
}
