/*
 * Immutable description of a texture's bytes: format, pixel width and height, number of mip
 * levels, and the data array, which is held by reference.
 */
using UnityEngine;

internal class TextureData
{
    private readonly TextureFormat textureFormat;
    private readonly int width;
    private readonly int height;
    private readonly int mipLevels;
    private readonly byte[] data;

    public TextureFormat GetFormat() => textureFormat;

    public int GetWidth() => width;

    public int GetHeight() => height;

    public int GetMipLevels() => mipLevels;

    public byte[] GetData() => data;

    public TextureData(TextureFormat textureFormat, int width, int height, int mipLevels, byte[] data)
    {
        this.textureFormat = textureFormat;
        this.width = width;
        this.height = height;
        this.mipLevels = mipLevels;
        this.data = data;
    }
}
