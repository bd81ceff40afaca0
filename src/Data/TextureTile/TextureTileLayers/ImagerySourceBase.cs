using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Geospatial;
using Microsoft.Maps.Unity;
using UnityEngine;

/// <summary>
/// Loads the texture tiles of a texture layer and turns them into textures on the main thread.
/// </summary>
internal abstract class ImagerySourceBase : TileCache<TextureTile, Texture2D>
{
    private static readonly HttpClient httpClient = new HttpClient();

    private readonly bool hasAlpha;

    protected ImagerySourceBase(string name, TextureTileLayer layer, bool hasAlpha, SemaphoreSlim semaphore, TileLayerLoader tileLayerLoader, DeveloperKeyValidator keyValidator, IReadOnlyList<TileId> tiles)
        : base(name, semaphore, tileLayerLoader, keyValidator, tiles)
    {
        this.hasAlpha = hasAlpha;
    }

    /// <summary>
    /// Gets the texture tile of the layer; null when the layer has none for the tile.
    /// </summary>
    protected abstract Task<TextureTile?> LoadTextureTileAsync(TileId tileId, CancellationToken cancellationToken = default);

    /// <inheritdoc />
    protected override async Task<TextureTile?> DownloadAsync(TileId tileId, CancellationToken cancellationToken = default)
    {
        TextureTile? tile = await LoadTextureTileAsync(tileId, cancellationToken).ConfigureAwait(false);
        if (tile.HasValue && tile.Value.GetSource() is UriTileSource uriSource)
        {
            // The image of a URL is fetched here, off the main thread.
            byte[] bytes = await httpClient.GetByteArrayAsync(uriSource.GetUri(), cancellationToken).ConfigureAwait(false);
            return TextureTile.FromImageData(bytes);
        }

        return tile.HasValue && tile.Value.GetSource() == null ? null : tile;
    }

    /// <inheritdoc />
    protected override void ConvertTile(TileId tileId, TextureTile tileData, out Texture2D texture, out long size)
    {
        switch (tileData.GetSource())
        {
            case RawTileData image:
                texture = TileTextureFactory.CreateTextureFromImage(tileId, image, true, false, hasAlpha, HideFlags.HideAndDontSave);
                break;
            case RawTileData2 raw:
                texture = TileTextureFactory.CreateTextureFromData(tileId, raw, true);
                break;
            default:
                texture = ((Texture2DSource)tileData.GetSource()).GetTexture();
                break;
        }

        size = (long)texture.width * texture.height * 4;
    }

    /// <inheritdoc />
    protected override void ApplyTile(Texture2D item)
    {
        Object.Destroy(item);
    }
}
