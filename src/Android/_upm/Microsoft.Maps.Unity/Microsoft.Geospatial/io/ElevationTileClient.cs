using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Geospatial;

/// <summary>
/// Retrieval methods specific to mercator elevation tile.
/// </summary>
internal class ElevationTileClient : ITileDataProvider
{
    private readonly ClientSession elevationTilesSession;

    /// <summary>
    /// The data retriever that provides the datasets.
    /// </summary>
    private readonly DataRetriever assetRetriever;

    /// <summary>
    /// Gets the retriever used for fetching datasets.
    /// </summary>
    /// <returns>The Data Retriever.</returns>
    public DataRetriever Retriever()
    {
        return this.assetRetriever;
    }

    /// <summary>
    /// The data attribution this dataset requires.
    /// </summary>
    private readonly OrderedDictionary attributions;

    /// <summary>
    /// The agency key that this data asset is fetched with.
    /// </summary>
    private readonly string agency;

    /// <summary>
    /// Gets the agency this provider is fetching data on behalf of.
    /// </summary>
    /// <returns> Agency.</returns>
    public string ProductKey()
    {
        return this.agency;
    }

    public ElevationTileClient(DataRetriever retriever, string agency = "hrdtm")
    {
        this.agency = agency;
        if (!string.IsNullOrWhiteSpace(agency))
        {
            this.attributions = new OrderedDictionary
            {
               ["diu"] = this.ProductKey()
            };
        }

        this.assetRetriever = retriever ?? throw new System.ArgumentNullException(nameof(retriever));
        var assemblyQualifiedName = typeof(ElevationTileClient).AssemblyQualifiedName;
        var elevationTilesAssemblyVersion = new AssemblyName(assemblyQualifiedName.Substring(assemblyQualifiedName.IndexOf(", ", StringComparison.Ordinal) + 2)).Version;
        this.elevationTilesSession = retriever.CreateRestRequest("ElevationTiles", elevationTilesAssemblyVersion);
    }

    /// <summary>
    /// Request an encoded tile.
    /// </summary>
    /// <param name="tileId">The tileId to fetch.</param>
    /// <param name="subdomainIndex">The mercator subdomain to use.</param>
    /// <param name="tileGenerationId">The tile generation id to fetch.</param>
    /// <param name="cancellationToken">The CancellationToken.</param>
    /// <returns>The content source with the ELEVATION_TILE data as body.</returns>
    public async Task<ContentSourceBase> FetchTileInfoAsync(TileId tileId, int subdomainIndex, int tileGenerationId, CancellationToken cancellationToken = default)
    {
        var arguments = new Dictionary<string, object>
        {
            { "subdomain", subdomainIndex },
            { "genId", tileGenerationId },
            { "tileId", tileId.ToKey() },
        };

        if (this.attributions != null)
        {
            arguments.Add("attkey=attval", this.attributions);
        }

        return await this.Retriever().SendWithParametersAsync<object>("elevation\\tile", this.elevationTilesSession, arguments, cancellationToken).ConfigureAwait(false);
    }

    /// <summary> Download the tile as a stream, and await stream is ready.</summary>
    /// <param name="tileId"> The tileId (quadkey) to fetch.</param>
    /// <param name="subdomainIndex"> The mercator subdomain to use.</param>
    /// <param name="tileGenerationId">The tile generation id to fetch.</param>
    /// <param name="cancellationToken"> The cancellation token.</param>
    /// <returns> ELEVATION_TILE finalized stream.</returns>
    public async Task<Stream> FetchTileStreamAsync(TileId tileId, int subdomainIndex, int tileGenerationId, CancellationToken cancellationToken = default)
    {
        return await (await this.FetchTileInfoAsync(tileId, subdomainIndex, tileGenerationId, cancellationToken).ConfigureAwait(false)).GetStreamAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Fetch a mapped, tile, and wait for it to download.
    /// </summary>
    /// <param name="tileId">The tileId to fetch.</param>
    /// <param name="subdomainIndex">The mercator subdomain to use.</param>
    /// <param name="tileGenerationId">The tile generation id to fetch.</param>
    /// <param name="cancellationToken">The CancellationToken.</param>
    /// <returns>Finalized memory buffer of the file.</returns>
    public async Task<byte[]> FetchTileBytesAsync(TileId tileId, int subdomainIndex, int tileGenerationId, CancellationToken cancellationToken = default)
    {
        return await (await this.FetchTileInfoAsync(tileId, subdomainIndex, tileGenerationId, cancellationToken).ConfigureAwait(false)).GetByteArrayAsync(cancellationToken).ConfigureAwait(false);
    }
}
