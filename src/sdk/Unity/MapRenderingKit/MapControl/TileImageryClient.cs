using Microsoft.Geospatial;
using Microsoft.Geospatial.VectorMath;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Class that exposes a set of APIs for accessing map data.
/// </summary>
internal class TileImageryClient : IDisposable
{
    #region Fields

    /// <summary>
    /// Whether this instance has already been disposed.
    /// </summary>
    private bool _isDisposed;

    /// <summary>
    /// Options used when decoding tiles.
    /// </summary>
    private readonly ChunkOptions _chunkOptions;

    /// <summary>
    /// Coordinate space that produced meshes are converted to.
    /// </summary>
    private readonly Handedness _handedness;

    private readonly string _elevationUriPattern;

    private readonly string _modelUriPattern;

    private readonly DataRetriever _dataRetriever;

    private readonly ConfigurationStore _configuration;

    private readonly MapSessionClient _sessionContext;

    private readonly TileCoverageMap _coverageMap;

    private readonly TileCoverageMap _modelCoverageMap;

    /// <summary>
    /// Maximum number of simultaneous connections for requests going through this <see cref="TileImageryClient"/> instance.
    /// </summary>
    private readonly  SemaphoreSlim _maxSimultaneousConnectionsSemaphore = new  SemaphoreSlim( 8 );

    private readonly ElevationTileLoader2 _elevationTileLoader;

    private readonly TileClient _tileClient;

    private readonly ModelTileLoader _modelTileLoader;

    /// <summary>
    /// Lazily-initialized background-async task for getting the imagery generation.
    /// </summary>
    private readonly Lazy<Task<int>> _imageryGenerationTask = new Lazy<Task<int>>();
    #endregion //Fields

    #region Properties

    /// <summary>
    /// Gets the key of the map session.
    /// </summary>
    public string SessionKey => _sessionContext.GetApiKey();

    /// <summary>
    /// Gets the map session client.
    /// </summary>
    public MapSessionClient SessionContext => _sessionContext;

    #endregion //Properties

    #region Constructors

    /// <summary>
    /// Returns a new instance of <see cref="TileImageryClient"/>.
    /// </summary>
    /// <param name="sessionDataRetriever">Instance of <see cref="SessionClient"/> to get data from.</param>
    /// <param name="options">The set of options to configure the map with.</param>
    /// <returns>A task that resolves to the resulting <see cref="TileImageryClient"/>.</returns>
    public static async Task<TileImageryClient> CreateAsync( SessionClient sessionDataRetriever, ClientOptions2 options = null )
    {
        if ( sessionDataRetriever == null )
        {
            throw new ArgumentNullException( nameof( sessionDataRetriever ) );
        }

        if (options == null)
        {
            options = new ClientOptions2();
        }

        var imageryGenerationTask = new Lazy<Task<int>>(async () =>
        {
            var generation =
                await sessionDataRetriever.GetGenerations().GetVersionAsync( new ServiceRequest( "image\\generation" ), default(CancellationToken) ).ConfigureAwait( false );
            return generation;
        });

        var mapDataSource = new TileImageryClient( options.ChunkOptions, options.TileMode,
            sessionDataRetriever.GetStore(), sessionDataRetriever.GetConfiguration(), sessionDataRetriever,
            imageryGenerationTask, options.ElevationUriPattern, options.CoverageUriPattern, options.ModelUriPattern);

        return mapDataSource;
    }

    /// <summary>
    /// Prevents a default instance of the <see cref="TileImageryClient"/> class from being created.
    /// </summary>
    /// <param name="chunkOptions">Options used when decoding tiles.</param>
    /// <param name="tileMode">The tile mode that selects the coordinate space.</param>
    /// <param name="sessionContext">The map session client.</param>
    /// <param name="configuration">The configuration store.</param>
    /// <param name="dataRetriever">The instance of <see cref="DataRetriever"/> to receive data.</param>
    /// <param name="imageryGenerationTask">The task to complete before generating requests.</param>
    /// <param name="elevationUriPattern">Pattern used for elevation tiles.</param>
    /// <param name="coverageUriPattern">Pattern used for the tile coverage map.</param>
    /// <param name="modelUriPattern">Pattern used for model tiles.</param>
    private TileImageryClient( ChunkOptions chunkOptions, TileModeOption tileMode, MapSessionClient sessionContext,
        ConfigurationStore configuration, DataRetriever dataRetriever, Lazy<Task<int>> imageryGenerationTask,
        string elevationUriPattern, string coverageUriPattern, string modelUriPattern)
    {
        _chunkOptions = chunkOptions;
        _handedness = tileMode == TileModeOption.Default ? Handedness.LeftHanded : Handedness.RightHanded;
        _sessionContext = sessionContext ?? throw new ArgumentNullException( nameof( sessionContext ) );
        _configuration = configuration ?? throw new ArgumentNullException( nameof( configuration ) );
        _dataRetriever = dataRetriever ?? throw new ArgumentNullException( nameof( dataRetriever ) );
        _imageryGenerationTask = imageryGenerationTask ?? throw new ArgumentNullException( nameof( imageryGenerationTask ) );
        _elevationUriPattern = elevationUriPattern;
        _modelUriPattern = modelUriPattern;

        _tileClient = new TileClient( _dataRetriever );

        _elevationTileLoader = new ElevationTileLoader2( _dataRetriever, elevationUriPattern, chunkOptions );

        _coverageMap = new TileCoverageMap( _dataRetriever, new CoverageMapType( coverageUriPattern, elevationUriPattern ) );

        _modelTileLoader = new ModelTileLoader( _dataRetriever, _modelUriPattern );

        _modelCoverageMap = new TileCoverageMap( _dataRetriever, new CoverageMapType( modelUriPattern, modelUriPattern ) );
    }
    #endregion //Constructors

    #region Public Methods

    public void Dispose()
    {
        DisposeResources( true );
        GC.SuppressFinalize( this );
    }

    protected virtual void DisposeResources( bool disposing )
    {
        if ( !_isDisposed )
        {
            if ( disposing )
            {
                _coverageMap.Dispose();
                _modelCoverageMap.Dispose();
                _maxSimultaneousConnectionsSemaphore.Dispose();
                _elevationTileLoader?.Dispose();
                _modelTileLoader?.Dispose();
            }

            _isDisposed = true;
        }
    }

    /// <summary>
    /// Checks whether the coverage map contains the specified tile ID.
    /// </summary>
    /// <param name="tileId">The tile ID.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns><c>true</c> if the tile is available, otherwise <c>false.</c></returns>
    public async Task<bool> HasTileAsync(TileId tileId, CancellationToken cancellationToken = default)
    {
        var result = await ContainsTileInternalAsync(tileId, _coverageMap, _maxSimultaneousConnectionsSemaphore, cancellationToken).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// Gets the elevation information of the specified tile from the coverage map.
    /// </summary>
    /// <param name="tileId">The tile index.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task that resolves to the elevation data, or null if there is none.</returns>
    public async Task<ElevationResponse?> GetTileInfoAsync(TileId tileId, CancellationToken cancellationToken = default)
    {
        var range = await GetTileInfoInternalAsync(tileId, _coverageMap, _maxSimultaneousConnectionsSemaphore, cancellationToken).ConfigureAwait(false);
        return range.HasValue ? new ElevationResponse(range.Value) : (ElevationResponse?)null;
    }

    /// <summary>
    /// Gets the elevation tile for the specified tile ID.
    /// </summary>
    /// <param name="tileId">The tile ID.</param>
    /// <param name="cancellationToken">Cancellation token to cancel request.</param>
    /// <returns>A task that resolves to the <see cref="TileGrid"/>.</returns>
    public async Task<TileGrid> GetTileAsync(TileId tileId, CancellationToken cancellationToken = default)
    {
        byte[] rawData;

        await _maxSimultaneousConnectionsSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            rawData = await _elevationTileLoader.GetTileBytesAsync(tileId, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _maxSimultaneousConnectionsSemaphore.Release();
        }

        cancellationToken.ThrowIfCancellationRequested();

        if (string.IsNullOrEmpty(_elevationUriPattern))
        {
            return TileReader.ReadTile(tileId, rawData);
        }

        return ElevationDecoder.Decode(tileId, rawData, _chunkOptions);
    }

    /// <summary>
    /// Builds the URI of an imagery tile.
    /// </summary>
    /// <param name="tileId">The TileId of the tile to load imagery for.</param>
    /// <param name="formatName">The layer path of the tile we are requesting.</param>
    /// <param name="substitutions">The substitution values of the request.</param>
    /// <param name="queryParameterName"></param>
    /// <param name="queryParameterValue"></param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns><see cref="Task{T}"/>.</returns>
    public async Task<Uri> BuildTileUrlAsync(TileId tileId, string formatName,
        Dictionary<string, string> substitutions, string queryParameterName, string queryParameterValue,
        CancellationToken cancellationToken = default)
    {
        var parameters = await ResolveImageryParametersAsync(_configuration, tileId, formatName,
            substitutions, queryParameterName, queryParameterValue, cancellationToken).ConfigureAwait(false);

        var result = _configuration.GetUri<string>(ConfigStrings.ConfigValue08, parameters);

        return result;
    }

    /// <summary>
    /// Gets the imagery data of a tile.
    /// </summary>
    /// <param name="tileId">The TileId of the tile to load imagery for.</param>
    /// <param name="formatName">The layer path of the tile we are requesting.</param>
    /// <param name="substitutions">The substitution values of the request.</param>
    /// <param name="queryParameterName"></param>
    /// <param name="queryParameterValue"></param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns><see cref="Task{T}"/>.</returns>
    public async Task<ImageResult?> GetTileDataAsync(TileId tileId, string formatName,
        Dictionary<string, string> substitutions = null, string queryParameterName = null,
        string queryParameterValue = null, CancellationToken cancellationToken = default)
    {
        await _maxSimultaneousConnectionsSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

        byte[] rawDataBytes = null;

        try
        {
            var parameters = await ResolveImageryParametersAsync(_configuration, tileId, formatName,
                substitutions, queryParameterName, queryParameterValue, cancellationToken).ConfigureAwait(false);

            var content = await _dataRetriever.SendWithParametersAsync<string>(ConfigStrings.ConfigValue08, null, parameters,
                cancellationToken).ConfigureAwait(false);

            rawDataBytes = await content.GetByteArrayAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _maxSimultaneousConnectionsSemaphore.Release();
        }

        cancellationToken.ThrowIfCancellationRequested();

        if(rawDataBytes == null || rawDataBytes.Length == 0)
        {
            return null;
        }

        var result = new ImageResult(tileId, rawDataBytes);
        return result;
    }

    /// <summary>
    /// Checks whether the model coverage map contains the specified tile ID.
    /// </summary>
    /// <param name="tileId">The tile ID.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns><c>true</c> if the tile is available, otherwise <c>false.</c></returns>
    public async Task<bool> TileExistsAsync(TileId tileId, CancellationToken cancellationToken = default)
    {
        var result = await ContainsTileInternalAsync(tileId, _modelCoverageMap, _maxSimultaneousConnectionsSemaphore, cancellationToken).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// Gets the elevation information of the specified tile from the model coverage map.
    /// </summary>
    /// <param name="tileId">The tile index.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task that resolves to the elevation data, or null if there is none.</returns>
    public async Task<ElevationResponse?> GetSecondaryTileInfoAsync(TileId tileId, CancellationToken cancellationToken = default)
    {
        var range = await GetTileInfoInternalAsync(tileId, _modelCoverageMap, _maxSimultaneousConnectionsSemaphore, cancellationToken).ConfigureAwait(false);
        return range.HasValue ? new ElevationResponse(range.Value) : (ElevationResponse?)null;
    }

    /// <summary>
    /// Loads the model tile and converts it into mesh and texture data.
    /// </summary>
    /// <param name="tileId">The tile ID.</param>
    /// <param name="generateMipmaps">Whether mipmaps are generated for the texture.</param>
    /// <param name="encoding">The texture encoding to produce.</param>
    /// <param name="cancellationToken">Cancellation token to cancel request.</param>
    /// <returns>A task that resolves to the <see cref="TileRenderKey"/>.</returns>
    public async Task<TileRenderKey> RenderTileAsync(TileId tileId, bool generateMipmaps = false,
        MeshEncoding encoding = MeshEncoding.Dxt1, CancellationToken cancellationToken = default)
    {
        await _maxSimultaneousConnectionsSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            using (var scene = await _modelTileLoader.GetModelTileAsync(tileId, _chunkOptions, true, cancellationToken).ConfigureAwait(false))
            using (TelemetryHub.StartScope(ConfigStrings.ConfigValue01))
            {
                return CreateRenderKey(scene, tileId, generateMipmaps, encoding);
            }
        }
        finally
        {
            _maxSimultaneousConnectionsSemaphore.Release();
        }
    }

    #endregion //Public Methods

    #region Private Methods

    /// <summary>
    /// Converts a loaded model tile into mesh and texture data.
    /// </summary>
    /// <param name="scene">The loaded model tile.</param>
    /// <param name="tileId">The tile ID.</param>
    /// <param name="generateMipmaps">Whether mipmaps are generated for the texture.</param>
    /// <param name="encoding">The texture encoding to produce.</param>
    /// <returns>The <see cref="TileRenderKey"/>.</returns>
    private unsafe TileRenderKey CreateRenderKey(MeshScene scene, TileId tileId, bool generateMipmaps, MeshEncoding encoding = MeshEncoding.Dxt1)
    {
        List<int> indices = null;
        Vector3F[] vertices = null;
        Vector2F[] colors = null;
        LatLon center = default(LatLon);
        Vector3D meshCenter = Vector3D.Zero;

        using (TelemetryHub.StartScope(ConfigStrings.ConfigValue02))
        {
            if (_handedness != scene.GetSpace())
            {
                scene.ReverseSpace();
            }

            Mesh2 mesh = scene.GetMeshes()[0];
            indices = mesh.GetTriangleIndices();
            vertices = mesh.GetRawVertices();
            colors = mesh.GetColors();
            center = TileOperations.CalculateGeoBoundingBox(tileId).Center;
            meshCenter = mesh.GetCenter();
        }

        int width = 0;
        int height = 0;
        int mipCount = 1;
        int byteCount = 0;
        NativeBuffer textureData = null;

        using (TelemetryHub.StartScope(ConfigStrings.ConfigValue03))
        {
            Frame frame = scene.GetTextures()[0];

            if (frame.GetFrameKind() == Frame.FrameKind.Basis)
            {
                int basisWidth;
                int basisHeight;
                BasisTranscoder.ReadImageDimensions((IntPtr)frame.GetBody(), frame.GetBody().GetSize(), out basisWidth, out basisHeight);
                width = basisWidth;
                height = basisHeight;

                if (encoding == MeshEncoding.Basis)
                {
                    scene.GetTextures().Clear();
                    textureData = frame.GetBody();
                }
                else
                {
                    using (TelemetryHub.StartScope(ConfigStrings.ConfigValue06))
                    {
                        var transcoder = new BasisTranscoder(_chunkOptions);
                        switch (encoding)
                        {
                            case MeshEncoding.Dxt1:
                                transcoder.SetFormat(BasisFormat.Bc1);
                                break;
                            case MeshEncoding.Etc2:
                                transcoder.SetFormat(BasisFormat.Etc2);
                                break;
                            case MeshEncoding.Dxt5:
                                transcoder.SetFormat(BasisFormat.Dxt5);
                                break;
                            case MeshEncoding.Atc:
                                transcoder.SetFormat(BasisFormat.Atc);
                                break;
                            case MeshEncoding.Etc1:
                                transcoder.SetFormat(BasisFormat.Etc1);
                                break;
                            default:
                                encoding = MeshEncoding.Pvrtc;
                                transcoder.SetFormat(BasisFormat.Pvrtc14_4BppRgba);
                                break;
                        }

                        textureData = transcoder.TranscodeCore((IntPtr)frame.GetBody(), frame.GetBody().GetSize(), generateMipmaps, out mipCount);
                    }
                }
            }
            else
            {
                NativeBuffer body = frame.GetBody();
                width = BitConverter.ToUInt16(new byte[] { body.GetByte(13), body.GetByte(12) }, 0);
                height = BitConverter.ToUInt16(new byte[] { body.GetByte(15), body.GetByte(14) }, 0);

                if (encoding == MeshEncoding.Dxt1)
                {
                    if (generateMipmaps)
                    {
                        MipChain.CalculateMipLayout(width, height, out byteCount, out mipCount);
                    }
                    else
                    {
                        byteCount = width * height / 2;
                    }

                    using (TelemetryHub.StartScope(ConfigStrings.ConfigValue04))
                    {
                        var decoder = new TextureDecoder();
                        decoder.Load(body.ToArray());
                        TextureUtils.ValidateHeader(decoder.GetHeader());
                        uint rowPitch = decoder.GetHeader().Width / 4u * TextureDecoder.GetBlockSize(decoder.GetHeader().Format);
                        textureData = new NativeBuffer(byteCount);
                        decoder.CopyToPointer((IntPtr)textureData, textureData.GetSize(), rowPitch, 0u);
                    }

                    if (generateMipmaps)
                    {
                        using (TelemetryHub.StartScope(ConfigStrings.ConfigValue05))
                        {
                            MipChain.ProcessTexture((IntPtr)textureData, textureData.GetSize(), width, height);
                        }
                    }
                }
                else
                {
                    encoding = MeshEncoding.Rgb24;
                    byteCount = width * height * 3;
                    byte[] compressed = new byte[width * height / 2];

                    using (TelemetryHub.StartScope(ConfigStrings.ConfigValue04))
                    {
                        var decoder = new TextureDecoder();
                        decoder.Load(body.ToArray());
                        TextureUtils.ValidateHeader(decoder.GetHeader());
                        uint rowPitch = decoder.GetHeader().Width / 4u * TextureDecoder.GetBlockSize(decoder.GetHeader().Format);
                        decoder.CopyToArray(compressed, 0, rowPitch, 0u);
                    }

                    fixed (byte* compressedPointer = compressed)
                    {
                        textureData = new NativeBuffer(byteCount);
                        TextureDecompressor.DecompressPointers(width, height, (IntPtr)compressedPointer, compressed.Length,
                            (IntPtr)textureData, textureData.GetSize(), width * 3);
                    }
                }
            }
        }

        var layerKey = new TileLayerKey(tileId, encoding, textureData, width, height, mipCount);
        var tileMesh = new TileMesh(tileId, vertices, colors, indices);
        return new TileRenderKey(tileId, center, meshCenter, tileMesh, layerKey, scene.GetTags());
    }

    /// <summary>
    /// Asynchronously checks whether the coverage map contains the specified tile.
    /// </summary>
    /// <param name="tileId">The tile ID.</param>
    /// <param name="coverageMap">The instance of <see cref="TileCoverageMap"/> to query data from.</param>
    /// <param name="concurrentRequestGate">Concurrent request gate.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task that resolves to <c>true</c> if the tile is available.</returns>
    private static async Task<bool> ContainsTileInternalAsync(
        TileId tileId,
        TileCoverageMap coverageMap,
        SemaphoreSlim concurrentRequestGate,
        CancellationToken cancellationToken)
    {
        await concurrentRequestGate.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            bool result = await coverageMap.ContainsTileAsync(tileId, cancellationToken).ConfigureAwait(false);
            return result;
        }
        finally
        {
            concurrentRequestGate.Release();
        }
    }

    /// <summary>
    /// Asynchronously gets the elevation range of the specified tile.
    /// </summary>
    /// <param name="tileId">The tile ID.</param>
    /// <param name="coverageMap">The instance of <see cref="TileCoverageMap"/> to query data from.</param>
    /// <param name="concurrentRequestGate">Concurrent request gate.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task that resolves to the <see cref="ElevationRange"/>, or null if there is none.</returns>
    private static async Task<ElevationRange?> GetTileInfoInternalAsync(
        TileId tileId,
        TileCoverageMap coverageMap,
        SemaphoreSlim concurrentRequestGate,
        CancellationToken cancellationToken)
    {
        await concurrentRequestGate.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            ElevationRange? result = await coverageMap.GetTileInfoAsync(tileId, cancellationToken).ConfigureAwait(false);
            return result;
        }
        finally
        {
            concurrentRequestGate.Release();
        }
    }

    private async Task<Dictionary<string, string>> ResolveImageryParametersAsync(
        ConfigurationStore configuration,
        TileId tileId,
        string formatName,
        Dictionary<string, string> substitutions,
        string queryParameterName,
        string queryParameterValue,
        CancellationToken cancellationToken)
    {
        var accessInfo = await _sessionContext.GetResultAsync(null, cancellationToken).ConfigureAwait(false);
        int generation = await _imageryGenerationTask.Value.ConfigureAwait(false);

        string path = configuration.Get(formatName);

        var resolvedSubstitutions = new Dictionary<string, string>(substitutions == null ? 0 : substitutions.Count);
        if (substitutions != null)
        {
            foreach (var substitution in substitutions)
            {
                resolvedSubstitutions.Add(substitution.Key, configuration.Get(substitution.Value));
            }
        }

        if (string.IsNullOrWhiteSpace(queryParameterName))
        {
            queryParameterName = ConfigStrings.ConfigValue17;
        }

        if (string.IsNullOrWhiteSpace(queryParameterValue))
        {
            queryParameterValue = ConfigStrings.ConfigValue16;
        }

        return new Dictionary<string, string>(resolvedSubstitutions)
        {
            { ConfigStrings.ConfigValue09, TileOperations.GetSubdomain(tileId).ToString(CultureInfo.InvariantCulture) },
            { ConfigStrings.ConfigValue10, tileId.ToKey() },
            { ConfigStrings.ConfigValue11, accessInfo.Name },
            { ConfigStrings.ConfigValue12, generation.ToString(CultureInfo.InvariantCulture) },
            { ConfigStrings.ConfigValue13, path },
            { ConfigStrings.ConfigValue14, queryParameterName },
            { ConfigStrings.ConfigValue15, queryParameterValue }
        };
    }
    #endregion //Private Methods
}
