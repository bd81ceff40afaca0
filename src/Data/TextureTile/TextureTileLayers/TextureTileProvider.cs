using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Geospatial;
using Microsoft.Maps.Unity;

/// <summary>
/// Loads the texture tiles of a custom <see cref="TextureTileLayer"/> from the layer itself.
/// </summary>
internal class TextureTileProvider : ImagerySourceBase
{
    private readonly TextureTileLayer layer;

    public TextureTileProvider(TextureTileLayer layer, SemaphoreSlim semaphore, TileLayerLoader tileLayerLoader, DeveloperKeyValidator keyValidator, IReadOnlyList<TileId> tiles)
        : base(layer.GetType().Name, layer, false, semaphore, tileLayerLoader, keyValidator, tiles)
    {
        this.layer = layer;
    }

    /// <inheritdoc />
    protected override Task<TextureTile?> LoadTextureTileAsync(TileId tileId, CancellationToken cancellationToken = default)
    {
        return layer.GetTexture(tileId, cancellationToken);
    }
}
