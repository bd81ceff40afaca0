using System;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Geospatial;

/// <summary>
/// <para>Helper to use when connecting to the tile service to request model tiles.</para>
/// </summary>
internal sealed class ModelTileLoader : IDisposable
{
    /// <summary>
    /// <para>Endpoint used when requesting a session ID.</para>
    /// </summary>
    internal static readonly string GenerationsEndpoint = StringDecoder.Decode(new byte[] { 1, 98, 88, 82, 52 });

    /// <summary>
    /// <para>Attribute key used when requesting a session ID.</para>
    /// </summary>
    internal static readonly string GenerationsKey = StringDecoder.Decode(new byte[] { 1, 100, 71, 89, 61 });

    /// <summary>
    /// <para>A <code><see cref="CoverageStore"/></code> instance used to obtain a session ID.</para>
    /// </summary>
    private readonly CoverageStore generations = null;

    /// <summary>
    /// <para>A <code><see cref="TileDataProvider"/></code> instance to serve as a tile data provider.</para>
    /// </summary>
    private readonly TileDataProvider dataProvider = null;

    /// <summary>
    /// <para>An int containing the session ID.</para>
    /// </summary>
    private int? sessionId = null;

    /// <summary>
    /// <para>Whether the session ID has been fetched yet.</para>
    /// </summary>
    private bool sessionFetched = false;

    /// <summary>
    /// <para>A <code><see cref="SemaphoreSlim"/></code> instance for locking between threads.</para>
    /// </summary>
    private readonly SemaphoreSlim semaphore = new SemaphoreSlim(initialCount: 1);

    /// <summary>
    /// <para>Whether <code><see cref="Dispose"/></code> has been called on this instance.</para>
    /// </summary>
    private bool alreadyDisposed = false;

    /// <summary>
    /// <para>Initializes a new instance of a <code><see cref="ModelTileLoader"/></code> class.</para>
    /// </summary>
    /// <param name="provider">A <code><see cref="DataRetriever"/></code> instance used for requests.</param>
    /// <param name="entityType">A string containing the entity type for use when building requests.</param>
    public ModelTileLoader(DataRetriever provider, string entityType = "3dv3")
    {
        // Only a DataRetriever2 supplies a CoverageStore. For any other retriever generations
        // stays null, so no session ID is ever requested and tiles go out with session ID 0.
        if (provider is DataRetriever2 retriever)
        {
            this.generations = retriever.GetGenerations();
        }

        // The same entity type later becomes the value of GenerationsKey in the session request,
        // through GetApiVersion.
        this.dataProvider = new TileDataLoader(
            provider,
            entityType);
    }

    /// <summary>
    /// <para>Initializes a new instance of a <code><see cref="ModelTileLoader"/></code> class.</para>
    /// </summary>
    /// <param name="generations">A <code><see cref="CoverageStore"/></code> instance used to obtain a session ID.</param>
    /// <param name="dataProvider">A <code><see cref="TileDataProvider"/></code> instance to serve as a tile data provider.</param>
    [Obsolete(message: "Use " + nameof(ModelTileLoader) + " with a SessionDataRetriever or other " + nameof(DataRetriever) + " instead of this constructor")]
    public ModelTileLoader(CoverageStore generations, TileDataProvider dataProvider)
    {
        // Both dependencies are required here. In the other constructor a null generations store
        // only turns off the session lookup.
        this.generations = generations ?? throw new ArgumentNullException(nameof(generations));
        this.dataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
    }

    /// <summary>
    /// <para>Asynchronously gets a model tile given the key to fetch.</para>
    /// </summary>
    /// <param name="tileId">A <code><see cref="Microsoft.Geospatial.TileId"/></code> instance identifying the tile.</param>
    /// <param name="format">The options used when parsing the tile.</param>
    /// <param name="isCompressed">Whether the tile data is compressed.</param>
    /// <param name="token">
    /// <para>A <code><see cref="CancellationToken"/></code> providing a signal that the operation has been canceled.</para>
    /// <para>The default token has no effect on the operation.</para>
    /// </param>
    /// <returns>A <code><see cref="Task"/></code> containing the parsed <code><see cref="MeshScene"/></code>.</returns>
    public async Task<MeshScene> GetModelTileAsync(
        TileId tileId,
        ChunkOptions format = default,
        bool isCompressed = false,
        CancellationToken token = default)
    {
        var tileResponse = await this.LoadTileResponseAsync(tileId, token).ConfigureAwait(continueOnCapturedContext: false);

        // Parsing runs on whichever thread finished the download, since the awaits above do not
        // return to the caller's context.
        var scene = ParseModelTile(tileResponse.GetBytes(), format, isCompressed);
        // Product IDs from the response header are copied onto the scene. They are null when the
        // header was missing.
        scene.SetTags(tileResponse.GetTags());

        return scene;
    }

    /// <summary>
    /// <para>Asynchronously gets the raw response of a tile together with its product IDs.</para>
    /// </summary>
    /// <param name="tileId">A <code><see cref="Microsoft.Geospatial.TileId"/></code> instance identifying the tile.</param>
    /// <param name="token">
    /// <para>A <code><see cref="CancellationToken"/></code> providing a signal that the operation has been canceled.</para>
    /// <para>The default token has no effect on the operation.</para>
    /// </param>
    /// <returns>A <code><see cref="Task"/></code> containing a <code><see cref="TaggedBytes"/></code> instance.</returns>
    public async Task<TaggedBytes> LoadTileResponseAsync(
        TileId tileId,
        CancellationToken token = default)
    {
        if (!(this.generations is null))
        {
            // Each tile request waits here until a session ID is stored or this attempt to fetch
            // one has finished.
            await this.EnsureSessionInitializedAsync(token).ConfigureAwait(continueOnCapturedContext: false);
        }

        // Arguments are positional: NextIndex fills the zoom parameter and the session ID fills
        // the index parameter. An unset session ID goes out as 0.
        var response = await this.dataProvider.GetTileResponseAsync(
            tileId,
            IndexRotator.NextIndex(),
            this.sessionId.GetValueOrDefault(),
            token).ConfigureAwait(continueOnCapturedContext: false);

        return response;
    }

    /// <summary>
    /// <para>Parses a model tile from an array of bytes containing a response.</para>
    /// </summary>
    /// <param name="responseBytes">An array of bytes containing raw response data.</param>
    /// <param name="format">The options used when parsing the tile.</param>
    /// <param name="isCompressed">Whether the tile data is compressed.</param>
    /// <returns>A <code><see cref="MeshScene"/></code> instance.</returns>
    public static MeshScene ParseModelTile(
        byte[] responseBytes,
        ChunkOptions format = default,
        bool isCompressed = false)
    {
        // The scope is disposed when the method returns, so its timing covers only
        // ModelReader.Load, including a load that throws.
        using var _ = TelemetryHub.StartScope(ServiceConstants.ModelArchiveName);

        var result = ModelReader.Load(
            responseBytes,
            format,
            isCompressed);

        return result;
    }

    /// <summary>
    /// <para>Ensure a session ID is available for use in future requests.</para>
    /// </summary>
    /// <param name="token">
    /// <para>A <code><see cref="CancellationToken"/></code> providing a signal that the operation has been canceled.</para>
    /// <para>The default token has no effect on the operation.</para>
    /// </param>
    /// <returns>A <code><see cref="Task"/></code> with nothing to return.</returns>
    private async Task EnsureSessionInitializedAsync(
        CancellationToken token = default)
    {
        // This unlocked check keeps the semaphore off the common path once a session ID has been
        // stored.
        if (!this.sessionFetched)
        {
            // WaitAsync sits outside the try, so a cancelled wait never reaches Release and cannot
            // over-release the semaphore. After Dispose this call throws ObjectDisposedException.
            await this.semaphore.WaitAsync(token).ConfigureAwait(continueOnCapturedContext: false);

            try
            {
                // Re-checked under the lock because callers queued behind the first one must not
                // repeat a lookup that already succeeded.
                if (!this.sessionFetched)
                {
                    var requestAttributes = new OrderedDictionary
                    {
                        [GenerationsKey] = this.dataProvider.GetApiVersion(),
                    };

                    this.sessionId = await this.generations.GetVersionAsync(
                        new ServiceRequest(GenerationsEndpoint, requestAttributes),
                        token).ConfigureAwait(continueOnCapturedContext: false);
                    // Only a non-null ID counts as fetched. A null result leaves the flag false so
                    // the next tile request retries, and tiles in the meantime use 0.
                    this.sessionFetched = this.sessionId.HasValue;
                }
            }
            finally
            {
                // Released in finally so a failing or cancelled GetVersionAsync does not block
                // every later caller.
                this.semaphore.Release();
            }
        }
    }

    /// <summary>
    /// <para>Dispose the session lock.</para>
    /// </summary>
    public void Dispose()
    {
        // Repeated calls are no-ops.
        if (!this.alreadyDisposed)
        {
            this.semaphore.Dispose();
            this.alreadyDisposed = true;
        }
    }
}
