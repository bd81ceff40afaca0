using System.Threading;
using System.Threading.Tasks;
using Microsoft.Geospatial;

/// <summary>
/// <para>Provides the raw data of model tiles.</para>
/// </summary>
internal interface TileDataProvider
{
    /// <summary>
    /// <para>Gets the entity type sent with requests.</para>
    /// </summary>
    string GetApiVersion();

    /// <summary>
    /// <para>Asynchronously gets the raw bytes of a tile with its product IDs.</para>
    /// </summary>
    Task<TaggedBytes> GetTileResponseAsync(TileId tileId, int zoom, int index, CancellationToken token = default);
}
