/*
 * Mutable holder for raw texture bytes and for the format, size and mip chain flag that describe
 * them. TextureTile.FromRawData fills every field through the setters, and the values are stored
 * exactly as given.
 */
using UnityEngine;

/// <summary>
/// Create a texture matching the raw data 
/// </summary>
internal class RawTileData2 : TileImageSource
{
    private TextureFormat textureFormat;
    private int width;
    private int height;
    private byte[] data;
    private bool mipChain;

    public TextureFormat GetFormat() => textureFormat;

    public void SetFormat(TextureFormat value) => textureFormat = value;

    public int GetWidth() => width;

    public void SetWidth(int value) => width = value;

    public int GetHeight() => height;

    public void SetHeight(int value) => height = value;

    public byte[] GetData() => data;

    public void SetData(byte[] value) => data = value;

    public bool GetMipChain() => mipChain;

    public void SetMipChain(bool value) => mipChain = value;
}
