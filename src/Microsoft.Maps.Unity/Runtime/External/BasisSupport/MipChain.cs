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

    /// <summary>Flips each level of the chain upside down (Unity's rows run from the bottom): block rows are reversed, and so are the pixel rows inside each block (only the rows in use on levels under 4 high).</summary>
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
}
