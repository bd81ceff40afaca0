/*
 * Fetches map imagery tiles as textures for one texture tile layer. The constructor reads the
 * layer once, keeping its language, a layer name and a set of request parameters built from its
 * label, road, imagery type, style and hill-shading options. Each tile load then awaits the shared
 * imagery client task and a session key, asks the client for that tile's image data with the
 * stored settings, and turns the bytes into a TextureTile. A missing client, session key or
 * response yields null instead of a tile. Because the settings are stored in readonly fields,
 * later changes to the layer object do not reach this source.
 */
using Microsoft.Geospatial;
using Microsoft.Maps.Unity;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>A texture tile source that downloads map imagery.</summary>
internal class TextureTileSource : ImagerySourceBase
{
    /// <summary>
    /// Copied from the layer at construction and turned into a culture code on each request.
    /// </summary>
    private readonly SystemLanguage language;

    private readonly SessionInitializer sessionInitializer;

    /// <summary>
    /// Shared task; every load awaits the same task, so the client is created once and later awaits
    /// reuse its result.
    /// </summary>
    private readonly Task<TileImageryClient> imageryClient;

    /// <summary>
    /// Computed once by GetLayerSettings; sent with every tile request.
    /// </summary>
    private readonly string layerName;

    /// <summary>
    /// Extra request parameters; stays empty for aerial imagery.
    /// </summary>
    private readonly Dictionary<string, string> layerParameters;

    /// <summary>Create a new TextureTileSource for reading and networking data.</summary>
    /// <param name="textureTileLayer">The layer whose settings select the imagery.</param>
    /// <param name="sessionInitializer">Provides the session key for network requests.</param>
    /// <param name="imageryClient">A task that will return the imagery client when completed.</param>
    /// <param name="networkThrottle">Limits the number of concurrent network requests.</param>
    /// <param name="tileLayerLoader">The loader that processes the tiles.</param>
    /// <param name="developerKeyValidator">Validates the developer key used for network requests.</param>
    /// <param name="tiles">The tiles passed on to the base source.</param>
    public TextureTileSource(
        DefaultTextureTileLayer textureTileLayer,
        SessionInitializer sessionInitializer,
        Task<TileImageryClient> imageryClient,
        SemaphoreSlim networkThrottle,
        TileLayerLoader tileLayerLoader,
        DeveloperKeyValidator developerKeyValidator,
        IReadOnlyList<TileId> tiles)
        :
        base(
            StringDecoder.Decode(new byte[] { 1, 76, 85, 108, 117, 100, 71, 86, 121, 98, 109, 70, 115, 86, 71, 86, 52, 100, 72, 86, 121, 90, 86, 82, 112, 98, 71, 86, 81, 99, 109, 57, 50, 97, 87, 82, 108, 99, 103, 61, 61 }),
            textureTileLayer, false, networkThrottle, tileLayerLoader, developerKeyValidator, tiles)
    {
        language = textureTileLayer.Language;
        this.sessionInitializer = sessionInitializer;
        this.imageryClient = imageryClient;
        // The settings are computed here, before any tile is loaded, so every request from this
        // source uses the same name and parameters.
        GetLayerSettings(textureTileLayer, out layerName, out layerParameters);
    }

    /// <inheritdoc/>
    protected override async Task<TextureTile?> LoadTextureTileAsync(TileId tileId, CancellationToken cancellationToken = default(CancellationToken))
    {
        // ConfigureAwait(false) lets the rest of the method run off the Unity main thread, so
        // nothing after this point touches Unity objects that need it.
        TileImageryClient client = await imageryClient.ConfigureAwait(false);
        // The session key is requested even when the client came back null, because both awaits
        // run before the check.
        string sessionKey = await sessionInitializer.GetSessionKeyAsync().ConfigureAwait(false);
        // Either value being null means no request can be made; null tells the caller there is no
        // tile.
        if (client == null || sessionKey == null)
        {
            return null;
        }

        // The session key is passed along with the language, so the culture code can depend on the
        // session.
        string cultureCode = SystemLangaugeConverter.ToCultureCode(language, sessionKey);
        ImageResult? result = await client.GetTileDataAsync(tileId, layerName, layerParameters, cultureCode, sessionKey, cancellationToken)
            .ConfigureAwait(false);

        // A response without a value becomes a null tile rather than an exception.
        if (!result.HasValue)
        {
            return null;
        }

        return TextureTile.FromImageData(result.Value.ImageData);
    }

    /// <summary>
    /// Builds the request layer name and parameters from the layer's switches, and is called only
    /// from the constructor.
    /// </summary>
    private static void GetLayerSettings(
        DefaultTextureTileLayer textureTileLayer,
        out string layerName,
        out Dictionary<string, string> layerParameters)
    {
        // Labels and roads give four combinations; the first matching branch picks one of four
        // decoded name templates.
        if (textureTileLayer.AreLabelsEnabled && textureTileLayer.AreRoadsEnabled)
        {
            layerName = StringDecoder.Decode(new byte[] { 1, 97, 87, 49, 104, 90, 50, 86, 99, 98, 71, 70, 53, 90, 88, 74, 122, 88, 72, 115, 119, 102, 86, 74, 118, 89, 87, 82, 122, 84, 71, 70, 105, 90, 87, 120, 122 });
        }
        else if (textureTileLayer.AreLabelsEnabled)
        {
            layerName = StringDecoder.Decode(new byte[] { 1, 97, 87, 49, 104, 90, 50, 86, 99, 98, 71, 70, 53, 90, 88, 74, 122, 88, 72, 115, 119, 102, 85, 120, 104, 89, 109, 86, 115, 99, 119, 61, 61 });
        }
        else if (textureTileLayer.AreRoadsEnabled)
        {
            layerName = StringDecoder.Decode(new byte[] { 1, 97, 87, 49, 104, 90, 50, 86, 99, 98, 71, 70, 53, 90, 88, 74, 122, 88, 72, 115, 119, 102, 86, 74, 118, 89, 87, 82, 122 });
        }
        else
        {
            layerName = StringDecoder.Decode(new byte[] { 1, 97, 87, 49, 104, 90, 50, 86, 99, 98, 71, 70, 53, 90, 88, 74, 122, 88, 72, 115, 119, 102, 81, 61, 61 });
        }

        // Only Aerial selects the first string; every other imagery type, not just Symbolic,
        // selects the second.
        string imageryType = textureTileLayer.ImageryType == MapImageryType.Aerial
            ? StringDecoder.Decode(new byte[] { 1, 89, 87, 86, 121, 97, 87, 70, 115 })
            : StringDecoder.Decode(new byte[] { 1, 99, 51, 108, 116, 89, 109, 57, 115, 97, 87, 77, 61 });
        // The decoded layer name acts as a composite format string with the imagery-type string
        // substituted in, and invariant culture keeps the result the same on every device locale.
        layerName = string.Format(CultureInfo.InvariantCulture, layerName, imageryType);

        // Starts empty, so aerial layers send no extra parameters.
        layerParameters = new Dictionary<string, string>();
        // Style and hill-shading parameters are added only for symbolic imagery.
        if (textureTileLayer.ImageryType == MapImageryType.Symbolic)
        {
            string styleKeyName = StringDecoder.Decode(new byte[] { 1, 99, 51, 82, 53, 98, 71, 86, 76, 90, 88, 107, 61 });
            string styleKeyValue = StringDecoder.Decode(new byte[] { 1, 97, 87, 49, 104, 90, 50, 86, 99, 99, 51, 82, 53, 98, 71, 86, 122, 88, 71, 116, 108, 101, 81, 61, 61 });
            layerParameters.Add(styleKeyName, styleKeyValue);

            string styleValueName = StringDecoder.Decode(new byte[] { 1, 99, 51, 82, 53, 98, 71, 86, 87, 89, 87, 120, 49, 90, 81, 61, 61 });
            // Each known style adds one value under the style-value key, next to the style key
            // added above.
            switch (textureTileLayer.ImageryStyle)
            {
                case MapImageryStyle.CanvasLight:
                    layerParameters.Add(styleValueName, StringDecoder.Decode(new byte[] { 1, 97, 87, 49, 104, 90, 50, 86, 99, 99, 51, 82, 53, 98, 71, 86, 122, 88, 72, 90, 104, 98, 72, 86, 108, 99, 49, 120, 106, 89, 87, 53, 50, 89, 88, 78, 77, 97, 87, 100, 111, 100, 65, 61, 61 }));
                    break;
                case MapImageryStyle.CanvasDark:
                    layerParameters.Add(styleValueName, StringDecoder.Decode(new byte[] { 1, 97, 87, 49, 104, 90, 50, 86, 99, 99, 51, 82, 53, 98, 71, 86, 122, 88, 72, 90, 104, 98, 72, 86, 108, 99, 49, 120, 106, 89, 87, 53, 50, 89, 88, 78, 69, 89, 88, 74, 114 }));
                    break;
                case MapImageryStyle.CanvasGray:
                    layerParameters.Add(styleValueName, StringDecoder.Decode(new byte[] { 1, 97, 87, 49, 104, 90, 50, 86, 99, 99, 51, 82, 53, 98, 71, 86, 122, 88, 72, 90, 104, 98, 72, 86, 108, 99, 49, 120, 106, 89, 87, 53, 50, 89, 88, 78, 72, 99, 109, 70, 53 }));
                    break;
                case MapImageryStyle.Light:
                    layerParameters.Add(styleValueName, StringDecoder.Decode(new byte[] { 1, 97, 87, 49, 104, 90, 50, 86, 99, 99, 51, 82, 53, 98, 71, 86, 122, 88, 72, 90, 104, 98, 72, 86, 108, 99, 49, 120, 121, 98, 50, 70, 107, 84, 71, 108, 110, 97, 72, 81, 61 }));
                    break;
                case MapImageryStyle.Dark:
                    layerParameters.Add(styleValueName, StringDecoder.Decode(new byte[] { 1, 97, 87, 49, 104, 90, 50, 86, 99, 99, 51, 82, 53, 98, 71, 86, 122, 88, 72, 90, 104, 98, 72, 86, 108, 99, 49, 120, 121, 98, 50, 70, 107, 82, 71, 70, 121, 97, 119, 61, 61 }));
                    break;
                case MapImageryStyle.HighContrastLight:
                    layerParameters.Add(styleValueName, StringDecoder.Decode(new byte[] { 1, 97, 87, 49, 104, 90, 50, 86, 99, 99, 51, 82, 53, 98, 71, 86, 122, 88, 72, 90, 104, 98, 72, 86, 108, 99, 49, 120, 111, 97, 87, 100, 111, 81, 50, 57, 117, 100, 72, 74, 104, 99, 51, 82, 77, 97, 87, 100, 111, 100, 65, 61, 61 }));
                    break;
                case MapImageryStyle.HighContrastDark:
                    layerParameters.Add(styleValueName, StringDecoder.Decode(new byte[] { 1, 97, 87, 49, 104, 90, 50, 86, 99, 99, 51, 82, 53, 98, 71, 86, 122, 88, 72, 90, 104, 98, 72, 86, 108, 99, 49, 120, 111, 97, 87, 100, 111, 81, 50, 57, 117, 100, 72, 74, 104, 99, 51, 82, 69, 89, 88, 74, 114 }));
                    break;
                case MapImageryStyle.Vibrant:
                    layerParameters.Add(styleValueName, StringDecoder.Decode(new byte[] { 1, 97, 87, 49, 104, 90, 50, 86, 99, 99, 51, 82, 53, 98, 71, 86, 122, 88, 72, 90, 104, 98, 72, 86, 108, 99, 49, 120, 50, 97, 87, 74, 121, 89, 87, 53, 48 }));
                    break;
                default:
                    // An unlisted style clears the dictionary, which also removes the style key
                    // added above, so no style parameters are sent.
                    layerParameters.Clear();
                    break;
            }

            // Hill shading adds two more entries and still runs after the default case has cleared
            // the dictionary.
            if (textureTileLayer.IsHillShadingEnabled)
            {
                layerParameters.Add(
                    StringDecoder.Decode(new byte[] { 1, 97, 71, 108, 115, 98, 70, 78, 111, 89, 87, 82, 112, 98, 109, 100, 76, 90, 88, 107, 61 }),
                    StringDecoder.Decode(new byte[] { 1, 97, 87, 49, 104, 90, 50, 86, 99, 97, 71, 108, 115, 98, 70, 78, 111, 89, 87, 82, 112, 98, 109, 100, 99, 97, 50, 86, 53 }));
                layerParameters.Add(
                    StringDecoder.Decode(new byte[] { 1, 97, 71, 108, 115, 98, 70, 78, 111, 89, 87, 82, 112, 98, 109, 100, 87, 89, 87, 120, 49, 90, 81, 61, 61 }),
                    StringDecoder.Decode(new byte[] { 1, 97, 87, 49, 104, 90, 50, 86, 99, 97, 71, 108, 115, 98, 70, 78, 111, 89, 87, 82, 112, 98, 109, 100, 99, 100, 109, 70, 115, 100, 87, 85, 61 }));
            }
        }
    }
}
