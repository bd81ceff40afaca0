using System;

/// <summary>
/// Expands DXT1 (BC1) blocks to 24-bit RGB pixels.
/// </summary>
internal static class TextureDecompressor
{
    /// <summary>
    /// Decodes <paramref name="width"/> x <paramref name="height"/> pixels of DXT1 blocks to RGB rows of <paramref name="rowPitch"/> bytes.
    /// </summary>
    public static unsafe void DecompressPointers(int width, int height, IntPtr source, int sourceLength, IntPtr destination, int destinationLength, int rowPitch)
    {
        var blocks = (CompressedBlock*)source;
        var pixels = (byte*)destination;
        int blocksPerRow = width / 4;
        int blockCount = Math.Min(blocksPerRow * (height / 4), sourceLength / sizeof(CompressedBlock));
        for (int i = 0; i < blockCount; i++)
        {
            DecodedBlock block = DecodedBlock.FromCompressedBlock(blocks + i);
            for (int y = 0; y < 4; y++)
            {
                for (int x = 0; x < 4; x++)
                {
                    int offset = ((i / blocksPerRow) * 4 + y) * rowPitch + ((i % blocksPerRow) * 4 + x) * 3;
                    if (offset + 3 > destinationLength)
                    {
                        continue;
                    }

                    uint index = block.GetIndices() >> (2 * (x + y * 4)) & 3u;
                    Rgb565Color color = index == 0 ? block.GetColor0() : index == 1 ? block.GetColor1() : index == 2 ? block.GetColor2() : block.GetColor3();
                    pixels[offset] = color.Red();
                    pixels[offset + 1] = color.Green();
                    pixels[offset + 2] = color.Blue();
                }
            }
        }
    }
}
