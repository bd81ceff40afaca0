using System.Threading.Tasks;

/// <summary>
/// Entry points of the maps SDK; its assembly carries the SDK version.
/// </summary>
internal static class MapsSdk
{
    /// <summary>
    /// Creates the imagery client of a signed-in session; mobile platforms decode into compact chunks.
    /// </summary>
    public static Task<TileImageryClient> CreateImageryClientAsync(SessionClient client, bool isMobile)
    {
        var options = new ClientOptions2();
        options.ChunkOptions = isMobile ? ChunkOptions.Compact : ChunkOptions.Default;
        return TileImageryClient.CreateAsync(client, options);
    }
}
