using System;

/// <summary>
/// Layout and orientation of a mip chain of 4x4 blocks of 8 bytes (BC1-style, 4 bits per pixel), down to 1x1.
/// </summary>
internal static class MipChain
{
    private const int BlockBytes = 8;

    /// <summary>The bytes and the number of levels of the full mip chain of a width x height image.</summary>
    public static void CalculateMipLayout(int width, int height, out int bytes, out int mips)
    {
        bytes = 0;
        mips = 0;
        while (true)
        {
            bytes += ((width + 3) / 4) * ((height + 3) / 4) * BlockBytes;
            mips++;
            if (width == 1 && height == 1)
            {
                return;
            }
            width = Math.Max(1, width / 2);
            height = Math.Max(1, height / 2);
        }
    }

    /// <summary>Makes each level after the first from the one above, then flips each level of the chain upside down (Unity's rows run from the bottom): block rows are reversed, and so are the pixel rows inside each block (only the rows in use on levels under 4 high).</summary>
    public static unsafe void ProcessTexture(IntPtr data, int size, int width, int height)
    {
        byte* level = (byte*)data;
        byte* end = level + size;
        while (level < end)
        {
            int columns = (width + 3) / 4;
            int rows = (height + 3) / 4;
            int rowBytes = columns * BlockBytes;
            if (level + rows * rowBytes > end)
            {
                return;
            }
            if (width > 1 || height > 1)
            {
                MakeNextLevel(level, width, height, end);
            }
            for (int top = 0, bottom = rows - 1; top <= bottom; top++, bottom--)
            {
                for (int i = 0; i < rowBytes; i++)
                {
                    byte upper = level[top * rowBytes + i];
                    level[top * rowBytes + i] = level[bottom * rowBytes + i];
                    level[bottom * rowBytes + i] = upper;
                }
            }
            int used = Math.Min(4, height);
            for (byte* block = level; block < level + rows * rowBytes; block += BlockBytes)
            {
                for (int top = 4, bottom = 3 + used; top < bottom; top++, bottom--)
                {
                    byte upper = block[top];
                    block[top] = block[bottom];
                    block[bottom] = upper;
                }
            }
            if (width == 1 && height == 1)
            {
                return;
            }
            level += rows * rowBytes;
            width = Math.Max(1, width / 2);
            height = Math.Max(1, height / 2);
        }
    }

    /// <summary>Fills the level after this one with the 2x2 averages of the decoded pixels of this level, each 4x4 block encoded again between its two most distant colours.</summary>
    private static unsafe void MakeNextLevel(byte* level, int aboveWidth, int aboveHeight, byte* end)
    {
        int pitch = (aboveWidth + 3) / 4 * 12;
        int aboveRows = (aboveHeight + 3) / 4;
        int bytes = (aboveWidth + 3) / 4 * aboveRows * BlockBytes;
        var above = new byte[pitch * aboveRows * 4];
        fixed (byte* rgb = above)
        {
            TextureDecompressor.DecompressPointers(pitch / 3, aboveRows * 4, (IntPtr)level, bytes, (IntPtr)rgb, above.Length, pitch);
        }
        level += bytes;
        int width = Math.Max(1, aboveWidth / 2);
        int height = Math.Max(1, aboveHeight / 2);
        int columns = (width + 3) / 4;
        int rows = (height + 3) / 4;
        if (level + rows * columns * BlockBytes > end)
        {
            return;
        }
        for (int i = 0; i < rows * columns; i++)
        {
            var pixels = new Rgb565Color[16];
            for (int p = 0; p < 16; p++)
            {
                int x = Math.Min(i % columns * 4 + p % 4, width - 1) * 2, y = Math.Min(i / columns * 4 + p / 4, height - 1) * 2;
                int[] sum = new int[3];
                for (int corner = 0; corner < 4; corner++)
                {
                    int offset = Math.Min(y + corner / 2, aboveHeight - 1) * pitch + Math.Min(x + corner % 2, aboveWidth - 1) * 3;
                    for (int c = 0; c < 3; c++)
                    {
                        sum[c] += above[offset + c];
                    }
                }
                pixels[p] = new Rgb565Color((byte)((sum[0] + 2) / 4), (byte)((sum[1] + 2) / 4), (byte)((sum[2] + 2) / 4));
            }
            Rgb565Color first = pixels[0], second = pixels[0];
            foreach (Rgb565Color a in pixels)
            {
                foreach (Rgb565Color b in pixels)
                {
                    if (a.DistanceSquared(b) > first.DistanceSquared(second))
                    {
                        first = a;
                        second = b;
                    }
                }
            }
            ushort one = Pack(first), two = Pack(second);
            var block = new CompressedBlock(Math.Max(one, two), Math.Min(one, two), 0u);
            DecodedBlock decoded = DecodedBlock.FromCompressedBlock(&block);
            Rgb565Color[] palette = { decoded.GetColor0(), decoded.GetColor1(), decoded.GetColor2(), decoded.GetColor3() };
            uint indices = 0u;
            for (int p = 0; p < 16; p++)
            {
                byte nearest = 0;
                for (byte n = 1; n < 4; n++)
                {
                    if (palette[n].DistanceSquared(pixels[p]) < palette[nearest].DistanceSquared(pixels[p]))
                    {
                        nearest = n;
                    }
                }
                indices = DecodedBlock.PackIndex(indices, nearest, (byte)(p % 4), (byte)(p / 4));
            }
            ((CompressedBlock*)level)[i] = new CompressedBlock(block.Color0(), block.Color1(), indices);
        }
    }

    /// <summary>The RGB565 value nearest to an 8-bit colour.</summary>
    private static ushort Pack(Rgb565Color color)
    {
        return new Rgb565Color((byte)((color.Red() * 31 + 127) / 255), (byte)((color.Green() * 63 + 127) / 255), (byte)((color.Blue() * 31 + 127) / 255)).ToRgb565();
    }
}
