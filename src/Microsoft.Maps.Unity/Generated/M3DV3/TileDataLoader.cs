using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Geospatial;

/// <summary>
/// <para>Tile data provider that requests model tiles through a <code><see cref="DataRetriever"/></code>.</para>
/// </summary>
internal class TileDataLoader : TileDataProvider
{
    /// <summary>
    /// <para>A <code><see cref="DataRetriever"/></code> instance for building paths and retrieving tile content.</para>
    /// </summary>
    private readonly DataRetriever sessionFetcher = null;

    /// <summary>
    /// <para>A <code><see cref="ClientSession"/></code> instance for use during requests.</para>
    /// </summary>
    private readonly ClientSession authProvider = null;

    /// <summary>
    /// <para>A string containing the entity type for use during requests.</para>
    /// </summary>
    private readonly string entityType = null;

    /// <summary>
    /// <para>An ordered dictionary containing the additional request attributes.</para>
    /// </summary>
    private readonly OrderedDictionary additionalRequestAttributes = null;

    /// <summary>
    /// <para>Gets the <code><see cref="DataRetriever"/></code> used for requests.</para>
    /// </summary>
    /// <returns>The retriever given to the constructor.</returns>
    public DataRetriever GetRetriever()
    {
        return this.sessionFetcher;
    }

    /// <summary>
    /// <para>Gets the <code><see cref="ClientSession"/></code> used for requests.</para>
    /// </summary>
    /// <returns>The session created by the constructor.</returns>
    public ClientSession GetSession()
    {
        return this.authProvider;
    }

    /// <summary>
    /// <para>Gets the entity type used for requests.</para>
    /// </summary>
    /// <returns>A string containing the entity type.</returns>
    public string GetApiVersion()
    {
        return this.entityType;
    }

    /// <summary>
    /// <para>Initializes a new instance of the <code><see cref="TileDataLoader"/></code> class given a retriever.</para>
    /// <para>Optionally takes an entity type for use when building requests.</para>
    /// </summary>
    /// <param name="retriever">A <code><see cref="DataRetriever"/></code> instance for requests.</param>
    /// <param name="entityType">A string containing the entity type for use when building requests.</param>
    public TileDataLoader(DataRetriever retriever, string entityType = "3dv3")
    {
        this.entityType = entityType;
        // A null retriever is rejected here, before it is used to create the session below.
        this.sessionFetcher = retriever ?? throw new ArgumentNullException(nameof(retriever));

        var typeName = typeof(TileDataLoader).AssemblyQualifiedName;
        var internalName = typeName.Substring(startIndex: typeName.IndexOf(value: ", ", comparisonType: StringComparison.Ordinal) + 2);
        var assemblyName = new AssemblyName(assemblyName: internalName);
        // AssemblyName.Version is null when the name carries no version.
        var version = assemblyName.Version;

        // The session is created once, with this assembly's version, and is reused by every
        // request from this loader.
        this.authProvider = this.GetRetriever().CreateRestRequest(
            StringDecoder.Decode(new byte[] { 1, 84, 86, 82, 89 }),
            version);

        // This is built after entityType is assigned, because GetApiVersion reads that field. The
        // same instance is sent with every request and is never modified after this point.
        this.additionalRequestAttributes = new OrderedDictionary
        {
            ["tf"] = this.GetApiVersion(),
        };
    }

    /// <summary>
    /// <para>Asynchronously gets the raw bytes of a tile.</para>
    /// </summary>
    /// <param name="tileId">A <code><see cref="Microsoft.Geospatial.TileId"/></code> instance identifying the tile.</param>
    /// <param name="zoom">An integer sent as the level of the request.</param>
    /// <param name="index">An integer sent as the index of the request.</param>
    /// <param name="token">
    /// <para>A <code><see cref="CancellationToken"/></code> providing a signal that the operation has been canceled.</para>
    /// <para>The default token has no effect on the operation.</para>
    /// </param>
    /// <returns>A <code><see cref="Task"/></code> containing the raw bytes of the tile.</returns>
    public async Task<byte[]> GetTileBytesAsync(
        TileId tileId,
        int zoom,
        int index,
        CancellationToken token = default)
    {
        var tileResource = await this.GetTileInfoAsync(
            tileId,
            zoom: zoom,
            index: index,
            token: token).ConfigureAwait(continueOnCapturedContext: false);

        // Unlike GetTileResponseAsync, this method ignores the response headers.
        var responseBytes = await tileResource.GetByteArrayAsync(token).ConfigureAwait(continueOnCapturedContext: false);
        return responseBytes;
    }

    /// <summary>
    /// <para>Asynchronously gets a <code><see cref="TaggedBytes"/></code> instance with the raw bytes of a tile and its product IDs.</para>
    /// </summary>
    /// <param name="tileId">A <code><see cref="Microsoft.Geospatial.TileId"/></code> instance identifying the tile.</param>
    /// <param name="zoom">An integer sent as the level of the request.</param>
    /// <param name="index">An integer sent as the index of the request.</param>
    /// <param name="token">
    /// <para>A <code><see cref="CancellationToken"/></code> providing a signal that the operation has been canceled.</para>
    /// <para>The default token has no effect on the operation.</para>
    /// </param>
    /// <returns>A <code><see cref="Task"/></code> containing a <code><see cref="TaggedBytes"/></code> with the raw bytes and the product IDs, if any.</returns>
    public async Task<TaggedBytes> GetTileResponseAsync(
        TileId tileId,
        int zoom,
        int index,
        CancellationToken token = default)
    {
        var tileResource = await this.GetTileInfoAsync(
            tileId,
            zoom: zoom,
            index: index,
            token: token).ConfigureAwait(continueOnCapturedContext: false);

        // Parse product ID(s)
        List<string> productIds = null;

        // Only the first header value is used. It is split on commas, each part is trimmed, and
        // blank parts are dropped. Example: " a, ,b " gives ["a", "b"].
        if (tileResource.Headers.TryGetValue("X-VE-TILEMETA-Product-IDs", out var ids))
        {
            // productIds stays null when the header is absent or has no values, but becomes an
            // empty list when every part is blank. Callers can receive either.
            if (ids != null && ids.Count > 0)
            {
                var splitIds = ids[0].Split(',');
                productIds = new List<string>(splitIds.Length);

                foreach (var id in splitIds)
                {
                    var trimmedId = id.Trim();

                    if (!string.IsNullOrWhiteSpace(trimmedId))
                    {
                        productIds.Add(trimmedId);
                    }
                }
            }
        }

        // Headers are read before the body is awaited. Both come from the same resource object.
        var responseBytes = await tileResource.GetByteArrayAsync(token).ConfigureAwait(continueOnCapturedContext: false);

        return new TaggedBytes(responseBytes, productIds);
    }

    /// <summary>
    /// <para>Asynchronously gets a <code><see cref="ContentSourceBase"/></code> instance for the tile.</para>
    /// </summary>
    /// <param name="tileId">A <code><see cref="Microsoft.Geospatial.TileId"/></code> instance identifying the tile.</param>
    /// <param name="zoom">An integer sent as the level of the request.</param>
    /// <param name="index">An integer sent as the index of the request.</param>
    /// <param name="token">
    /// <para>A <code><see cref="CancellationToken"/></code> providing a signal that the operation has been canceled.</para>
    /// <para>The default token has no effect on the operation.</para>
    /// </param>
    /// <returns>A <code><see cref="Task"/></code> containing a <code><see cref="ContentSourceBase"/></code> instance that can be read to obtain raw bytes.</returns>
    public async Task<ContentSourceBase> GetTileInfoAsync(
        TileId tileId,
        int zoom,
        int index,
        CancellationToken token = default)
    {
        // A new dictionary is built per call, with zoom under LevelKey and index under IndexKey.
        // It is filled with Add, so the key constants must be distinct or construction throws
        // ArgumentException. The shared attribute collection goes in as one nested value, and
        // SendWithParametersAsync decides how it is encoded.
        var additionalRequestAttributes = new Dictionary<string, object>
        {
            { ServiceConstants.LevelKey, zoom },
            { ServiceConstants.IndexKey, index },
            { ServiceConstants.TileIdKey, tileId.ToKey() },
            { "attkey=attval", this.additionalRequestAttributes },
        };

        var requestResponse = await this.GetRetriever().SendWithParametersAsync<object>(
            ServiceConstants.TileEndpoint,
            this.GetSession(),
            additionalRequestAttributes,
            token).ConfigureAwait(continueOnCapturedContext: false);

        return requestResponse;
    }
}
