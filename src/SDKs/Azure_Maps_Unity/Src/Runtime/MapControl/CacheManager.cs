namespace Microsoft.Maps.Unity
{
    /// <summary>
    /// The global budget of the map data caches.
    /// </summary>
    internal static class CacheManager
    {
        /// <summary>
        /// Size in bytes each tile cache may hold before it drops the least recently used tiles.
        /// </summary>
        internal static long QueryCacheSize { get; private set; } = ChunkMap<object, object>.DefaultMaxSize;

        internal static void ConfigureQueryCacheSize(long sizeInBytes)
        {
            QueryCacheSize = sizeInBytes;
        }
    }
}
