using System;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Geospatial;

/// <summary>
/// Fetches elevation tiles through an <see cref="ElevationTileClient"/>, with the generation id of the elevation product
/// looked up once, as <see cref="ModelTileLoader"/> does for model tiles.
/// </summary>
internal sealed class ElevationTileLoader2 : IDisposable
{
    /// <summary>
    /// Generation entry type of elevation tiles; the product goes with it under the client's attribute key.
    /// </summary>
    internal const string GenerationsEndpoint = "elevation";

    private readonly CoverageStore generations;

    private readonly ElevationTileClient tileClient;

    private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1);

    private int generationId;

    private bool generationFetched;

    public ElevationTileLoader2(DataRetriever retriever, string agency, ChunkOptions chunkOptions)
    {
        if (retriever is DataRetriever2 retriever2)
        {
            this.generations = retriever2.GetGenerations();
        }

        this.tileClient = new ElevationTileClient(retriever, agency);
    }

    /// <summary>
    /// Fetches the encoded elevation tile.
    /// </summary>
    public async Task<byte[]> GetTileBytesAsync(TileId tileId, CancellationToken cancellationToken = default)
    {
        if (this.generations != null && !this.generationFetched)
        {
            await this.semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                if (!this.generationFetched)
                {
                    var attributes = new OrderedDictionary { ["diu"] = this.tileClient.ProductKey() };
                    this.generationId = await this.generations.GetVersionAsync(new ServiceRequest(GenerationsEndpoint, attributes), cancellationToken).ConfigureAwait(false);
                    this.generationFetched = true;
                }
            }
            finally
            {
                this.semaphore.Release();
            }
        }

        return await this.tileClient.FetchTileBytesAsync(tileId, IndexRotator.NextIndex(), this.generationId, cancellationToken).ConfigureAwait(false);
    }

    public void Dispose()
    {
        this.semaphore.Dispose();
    }
}
