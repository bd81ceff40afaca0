using System.Collections.Specialized;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Geospatial;

/// <summary>
/// Requests the parts of a tile coverage map: its level index, its schema and its tiles.
/// </summary>
internal interface TileClientBase
{
    Task<LevelIndex> GetLevelsAsync(int level, int index, string key, OrderedDictionary options, CancellationToken cancellationToken = default(CancellationToken));

    Task<SchemaModel> GetMetadataAsync(int level, int index, string key, OrderedDictionary options, CancellationToken cancellationToken = default(CancellationToken));

    Task<Stream> GetTileStreamAsync(TileId tileId, int level, int index, string key, OrderedDictionary options, CancellationToken cancellationToken = default(CancellationToken));
}
