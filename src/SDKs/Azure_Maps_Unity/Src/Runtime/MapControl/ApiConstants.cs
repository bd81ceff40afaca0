/// <summary>
/// Names and values the map session uses: the client identity sent at sign-in, the request rewrite routes,
/// their parameters, the values they match and the generation entry types they rewrite to, and telemetry scope names.
/// </summary>
internal static class ApiConstants
{
    public const string ClientId = "MapsSDK";
    public const string ClientName = "MapsSDK-Unity";

    public const string LanguageRouteKey = "language";
    public const string LanguageFallbackRouteKey = "languageFallback";
    public const string ViewModeRouteKey = "viewMode";
    public const string MapStyleRouteKey = "mapStyle";
    public const string TerrainRouteKey = "terrain";

    public const string LanguageParameter = "lang";
    public const string LanguageFallbackParameter = "langFallback";
    public const string ViewModeParameter = "mode";
    public const string MapStyleParameter = "style";
    public const string TerrainParameter = "terrain";

    public const string PrimaryLanguageValue = "en";
    public const string PrimaryLanguageTarget = "image\\generation\\en";
    public const string SecondaryLanguageValue = "fr";
    public const string SecondaryLanguageTarget = "image\\generation\\fr";
    public const string RegionalLanguageValue = "ja";
    public const string RegionalLanguageTarget = "image\\generation\\ja";
    public const string AlternateLanguageValue = "zh";
    public const string AlternateLanguageTarget = "image\\generation\\zh";
    public const string ExtendedLanguageValue = "ar";
    public const string ExtendedLanguageTarget = "image\\generation\\ar";

    public const string RegionalFallbackTarget = "image\\generation\\ja\\fallback";
    public const string AlternateFallbackTarget = "image\\generation\\zh\\fallback";
    public const string ExtendedFallbackTarget = "image\\generation\\ar\\fallback";

    public const string ViewModeValue = "3d";
    public const string ViewModeTarget = "mtx";
    public const string AlternateViewModeValue = "2d";
    public const string AlternateViewModeTarget = "image\\generation";

    public const string MapStyleValue = "dark";
    public const string MapStyleTarget = "image\\generation\\dark";

    public const string TerrainValue = "on";
    public const string TerrainTarget = "elevation";

    public const string RecalculateNormalsScope = "MeshData.RecalculateNormals";
    public const string TransformScope = "MapTilesTextureTileLayer.Transform";
}
