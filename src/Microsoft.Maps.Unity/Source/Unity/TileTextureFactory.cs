/*
 * Creates Unity textures for map tiles from encoded images, from raw data with an optional mip
 * chain, or from pixel bytes held in a managed array or native buffer. CreateTileTexture and
 * CreateTextureFromSource choose a format and color space and pass everything to
 * CreateTextureCore. That method applies clamp wrapping and bilinear or trilinear filtering by mip
 * count, then uploads the data. IsTextureFormatSupported records R16 support once, when the class
 * is initialized.
 */
using System;
using Microsoft.Geospatial;
using UnityEngine;

internal static class TileTextureFactory
{
    internal static readonly bool IsTextureFormatSupported = SystemInfo.SupportsTextureFormat(TextureFormat.R16);

    internal static Texture2D CreateTextureFromImage(TileId tileId, RawTileData image, bool mipMaps, bool compressed, bool hasAlpha, HideFlags flags, bool apply = true)
    {
        // Compressed input picks DXT5 with alpha and DXT1 without; uncompressed input picks RGBA32
        // or RGB24. The 4x4 size is a placeholder that LoadImage replaces with the decoded image
        // size.
        var texFormat = compressed ? (hasAlpha ? TextureFormat.DXT5 : TextureFormat.DXT1) : (hasAlpha ? TextureFormat.RGBA32 : TextureFormat.RGB24);
        var texture = new Texture2D(4, 4, texFormat, mipMaps, false)
        {
            name = tileId.ToKey(),
        };
        texture.filterMode = mipMaps ? FilterMode.Trilinear : FilterMode.Bilinear;
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.hideFlags = flags;
        texture.LoadImage(image.Bytes, apply);
        return texture;
    }

    internal static Texture2D CreateTextureFromData(TileId tileId, RawTileData2 source, bool shouldGenerateMips)
    {
        var texture = new Texture2D(source.GetWidth(), source.GetHeight(), source.GetFormat(), source.GetMipChain());
        texture.filterMode = source.GetMipChain() ? FilterMode.Trilinear : FilterMode.Bilinear;
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.name = tileId.ToKey();
        texture.hideFlags = HideFlags.HideAndDontSave;
        texture.LoadRawTextureData(source.GetData());
        // Mipmaps are generated only when the source has no mip chain and the caller asks for
        // them. The texture is made unreadable after upload.
        texture.Apply(!source.GetMipChain() && shouldGenerateMips, true);
        return texture;
    }

    internal static Texture2D CreateTileTexture(TileId tileId, TileTextureData imageData, HideFlags flags, int hierarchyLevel = 0, bool keepData = false)
    {
        // RFloat data is created as linear; every other format is created as sRGB.
        var linear = imageData.Format == TextureFormat.RFloat;

        return CreateTextureCore(tileId.ToString(), imageData.RawData, imageData.Source, imageData.Width, imageData.Height, imageData.MipLevels, imageData.Format, linear, flags, hierarchyLevel, keepData);
    }

    internal static Texture2D CreateTextureFromSource(TileId tileId, NativeBuffer source, bool hdr, int width, int height, HideFlags flags, int hierarchyLevel = 0, bool keepData = false)
    {
        // Always a single-level linear texture: hdr selects R16, otherwise RG16.
        return CreateTextureCore(tileId.ToString(), null, source, width, height, 1, hdr ? TextureFormat.R16 : TextureFormat.RG16, true, flags, hierarchyLevel, keepData);
    }

    internal static Texture2D CreateTextureCore(string nameOfTexture, byte[] bytes, NativeBuffer bytesNative, int width, int height, int mipLevels, TextureFormat textureFormat, bool linear, HideFlags flags, int hierarchyLevel = 0, bool keepData = false)
    {
        var texture = new Texture2D(width, height, textureFormat, mipLevels > 1, linear);
        texture.filterMode = mipLevels > 1 ? FilterMode.Trilinear : FilterMode.Bilinear;
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.name = nameOfTexture;
        // The hierarchy level becomes the anisotropic filtering level.
        texture.anisoLevel = hierarchyLevel;
        texture.hideFlags = flags;
        // A managed array takes precedence over a native buffer, and with neither the pixels are
        // never loaded. A native buffer with a zero pointer is not loaded either; GetReleased is
        // called on it instead.
        if (bytes != null)
        {
            texture.LoadRawTextureData(bytes);
        }
        else if (bytesNative != null)
        {
            if ((IntPtr)bytesNative != IntPtr.Zero)
            {
                texture.LoadRawTextureData((IntPtr)bytesNative, bytesNative.GetSize());
            }
            else
            {
                bytesNative.GetReleased();
            }
        }
        // Unless keepData is set, the CPU copy is released and the texture becomes unreadable.
        texture.Apply(false, !keepData);
        return texture;
    }
}
