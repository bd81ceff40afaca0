using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Loads the vector data ("odvs") resources: schema modules, header archives, data indexes and chunks.
/// </summary>
internal interface LoaderBase
{
    Task<Dictionary<int, SchemaModel>> GetModulesAsync(int id, CancellationToken token = default);

    Task<BinaryReader> FetchPayloadAsync(int id, string name, string version, CancellationToken token = default);

    Task<ChunkIndexMessage> GetResourceAsync(DataKind kind, int id, CancellationToken token = default);

    Task<DataIndexMessage> GetDocumentAsync(DataKind kind, int id, CancellationToken token = default);

    Task<ChunkResponseMessage> GetBundleAsync(DataKind kind, int id, TileKey context, CancellationToken token = default);
}
