using System.Collections.Generic;
using Microsoft.Geospatial;
using UnityEngine;

/// <summary>
/// A loaded elevation tile: its heights as a texture and in native memory, with the scale that turns them into meters.
/// </summary>
internal class TextureTileEntry
{
    private readonly TileId tileId;
    private readonly TileLevelOfDetail levelOfDetail;
    private readonly int width;
    private readonly int height;
    private NativeBuffer data;
    private Texture2D texture;
    private readonly float scale;
    private readonly float minHeight;
    private readonly float heightRange;

    public TextureTileEntry(TileId tileId, TileLevelOfDetail levelOfDetail, int width, int height, NativeBuffer data, Texture2D texture, float scale, float minHeight, float heightRange)
    {
        this.tileId = tileId;
        this.levelOfDetail = levelOfDetail;
        this.width = width;
        this.height = height;
        this.data = data;
        this.texture = texture;
        this.scale = scale;
        this.minHeight = minHeight;
        this.heightRange = heightRange;
    }

    /// <summary>Releases the texture and the native heights.</summary>
    public void Release()
    {
        Object.Destroy(texture);
        texture = null;
        data?.Dispose();
        data = null;
    }

    public MercatorBoundingBox Bounds() => tileId.ToMercatorBoundingBox();

    public TileId Tile() => tileId;

    /// <summary>Size in bytes.</summary>
    public long SizeInBytes() => (long)width * height * 4;

    public Texture2D Texture() => texture;

    public float Scale() => scale;

    public float MinHeight() => minHeight;

    public float HeightRange() => heightRange;
}

/// <summary>
/// Orders elevation tiles by tile id, coarser levels first.
/// </summary>
internal sealed class TextureTileEntryComparer : IComparer<TextureTileEntry>
{
    public int Compare(TextureTileEntry x, TextureTileEntry y)
    {
        return TileComparer.Instance.Compare(x.Tile(), y.Tile());
    }
}
