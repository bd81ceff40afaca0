/*
 * Loads image tiles for the traffic texture layer. Each request waits for the shared imagery
 * client and a session key, and returns an empty result if either is null. It then fetches the
 * tile bytes using a culture code and the stored attribution string, and wraps the returned image
 * bytes as a TextureTile.
 */
using Microsoft.Geospatial;
using Microsoft.Maps.Unity;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

internal class TrafficTileLoader : ImagerySourceBase
{
    private readonly SessionInitializer sessionInitializer;
    private readonly Task<TileImageryClient> imageryClient;
    private readonly string attribution = StringDecoder.Decode(new byte[] { 1, 97, 87, 49, 104, 90, 50, 86, 99, 98, 71, 70, 53, 90, 88, 74, 122, 88, 72, 82, 121, 89, 87, 90, 109, 97, 87, 77, 61 });

    public TrafficTileLoader(DefaultTrafficTextureTileLayer tileLayer, SessionInitializer sessionInitializer, Task<TileImageryClient> imageryClient, SemaphoreSlim semaphore, TileLayerLoader tileLayerLoader, DeveloperKeyValidator keyValidator) :
        base(StringDecoder.Decode(new byte[] { 1, 83, 87, 53, 48, 90, 88, 74, 117, 89, 87, 120, 85, 99, 109, 70, 109, 90, 109, 108, 106, 86, 71, 86, 52, 100, 72, 86, 121, 90, 86, 82, 112, 98, 71, 86, 81, 99, 109, 57, 50, 97, 87, 82, 108, 99, 103, 61, 61 }), tileLayer, true, semaphore, tileLayerLoader, keyValidator, null)
    {
        this.sessionInitializer = sessionInitializer;
        this.imageryClient = imageryClient;
    }

    protected override async Task<TextureTile?> LoadTextureTileAsync(TileId tileId, CancellationToken cancellationToken = default)
    {
        // Initialize the data source for usage.
        var client = await imageryClient.ConfigureAwait(false);
        // Both awaits run on every tile request. Once the client task has completed, awaiting it
        // again simply returns the same client.
        var sessionKey = await sessionInitializer.GetSessionKeyAsync().ConfigureAwait(false);

        if (client == null || sessionKey == null)
        {
            return null; // empty tile
        }

        // The culture code comes from English and the session key, not from the device language.
        var currentCulture = SystemLangaugeConverter.ToCultureCode(SystemLanguage.English, sessionKey);

        var imageData = await client.GetTileDataAsync(
            tileId,
            attribution,
            null,
            currentCulture,
            sessionKey,
            cancellationToken).ConfigureAwait(false);

        // A null response gives an empty tile, just as a missing client or key does. Otherwise the
        // bytes are wrapped as compressed image data.
        return imageData == null ? new TextureTile?() : TextureTile.FromImageData(imageData.Value.ImageData);
    }
}
