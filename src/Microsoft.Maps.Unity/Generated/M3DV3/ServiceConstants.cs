/// <summary>
/// <para>Constant values used for tile service requests and model loading.</para>
/// </summary>
internal static class ServiceConstants
{
    /// <summary>
    /// <para>Name of the primary resource.</para>
    /// </summary>
    internal static readonly string PrimaryResourceName = StringDecoder.Decode(new byte[] { 1, 82, 50, 86, 118, 98, 87, 86, 48, 99, 110, 108, 78, 98, 50, 82, 108, 98, 67, 53, 69, 90, 87, 78, 118, 90, 71, 85, 61 });

    /// <summary>
    /// <para>Name of the secondary resource.</para>
    /// </summary>
    internal static readonly string SecondaryResourceName = StringDecoder.Decode(new byte[] { 1, 82, 50, 86, 118, 98, 87, 86, 48, 99, 110, 108, 78, 98, 50, 82, 108, 98, 67, 53, 77, 87, 107, 49, 66, 82, 71, 86, 106, 98, 50, 49, 119, 99, 109, 86, 122, 99, 119, 61, 61 });

    /// <summary>
    /// <para>Name of the metadata resource.</para>
    /// </summary>
    internal static string MetadataResourceName = StringDecoder.Decode(new byte[] { 1, 82, 50, 86, 118, 98, 87, 86, 48, 99, 110, 108, 78, 98, 50, 82, 108, 98, 67, 53, 97, 85, 51, 82, 104, 98, 109, 82, 104, 99, 109, 82, 69, 90, 87, 78, 118, 98, 88, 66, 121, 90, 88, 78, 122 });

    /// <summary>
    /// <para>Name of the timing scope used while loading a model.</para>
    /// </summary>
    internal static string ModelArchiveName = StringDecoder.Decode(new byte[] { 1, 82, 50, 86, 118, 98, 87, 86, 48, 99, 110, 108, 78, 98, 50, 82, 108, 98, 67, 53, 77, 98, 50, 70, 107 });

    /// <summary>
    /// <para>Request attribute key for the level.</para>
    /// </summary>
    internal static string LevelKey = StringDecoder.Decode(new byte[] { 1, 99, 51, 86, 105, 90, 71, 57, 116, 89, 87, 108, 117 });

    /// <summary>
    /// <para>Request attribute key for the index.</para>
    /// </summary>
    internal static string IndexKey = StringDecoder.Decode(new byte[] { 1, 90, 50, 86, 117, 83, 87, 81, 61 });

    /// <summary>
    /// <para>Request attribute key for the tile ID.</para>
    /// </summary>
    internal static string TileIdKey = StringDecoder.Decode(new byte[] { 1, 100, 71, 108, 115, 90, 85, 108, 107 });

    /// <summary>
    /// <para>Endpoint used when requesting tiles.</para>
    /// </summary>
    internal static string TileEndpoint = StringDecoder.Decode(new byte[] { 1, 98, 87, 57, 107, 90, 87, 120, 99, 100, 71, 108, 115, 90, 81, 61, 61 });
}
