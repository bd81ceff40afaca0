using System.Collections.Generic;
using Microsoft.Geospatial;
using Microsoft.Maps.Unity;
using UnityEngine;

/// <summary>
/// The imagery handlers of the texture layers, in layer order.
/// </summary>
internal class TextureTileState : TileSourceList<ImagerySourceBase, TextureTileLayer>
{
    /// <summary>
    /// Fills <paramref name="targets"/> with one texture per layer for the tile: the layer's own texture of the tile or of
    /// its nearest loaded ancestor, else <paramref name="texture"/> when one is given.
    /// </summary>
    public void UpdateTexture(TileId tileId, Texture2D texture, List<TextureTileTarget> targets)
    {
        targets.Clear();
        foreach (ImagerySourceBase source in this)
        {
            if (source != null && source.TryGetAncestor(tileId, out Texture2D layerTexture, out TileId sourceTileId))
            {
                targets.Add(new TextureTileTarget(sourceTileId, layerTexture));
            }
            else if (texture != null)
            {
                targets.Add(new TextureTileTarget(tileId, texture));
            }
        }
    }
}

/// <summary>
/// The texture a layer gives a tile, and the tile the texture belongs to (the tile itself or an ancestor).
/// </summary>
internal readonly struct TextureTileTarget
{
    public TextureTileTarget(TileId sourceTileId, Texture2D texture)
    {
        SourceTileId = sourceTileId;
        Texture = texture;
    }

    public TileId SourceTileId { get; }

    public Texture2D Texture { get; }
}
