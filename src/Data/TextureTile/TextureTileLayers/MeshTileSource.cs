using Microsoft.Geospatial;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>A tile source that downloads textured mesh tiles.</summary>
internal class MeshTileSource : CachedElevationSource
{
    /// <summary>Tiles that are known to have no data.</summary>
    private readonly ChunkMap<TileId, byte> tree = new ChunkMap<TileId, byte>();

    /// <summary>
    /// Whether to detect texture compression support on the device and request
    /// a compressed texture format if available.
    /// </summary>
    private readonly bool detectTextureCompression;

    private readonly Task<TileImageryClient> imageryMetadata;

    private readonly bool hololensException;

    private readonly bool supportsAstcTextures;

    public event EventHandler CacheUpdated;

    /// <summary>Create a new MeshTileSource for reading and networking data.</summary>
    /// <param name="imageryMetadata">A task that will return the imagery client when completed.</param>
    /// <param name="networkThrottle">Limits the number of concurrent network requests.</param>
    /// <param name="tileLayerLoader">The loader that processes the tiles.</param>
    /// <param name="developerKeyValidator">Validates the developer key used for network requests.</param>
    /// <param name="detectTextureCompression">
    /// Whether to detect texture compression support on the device and use a compressed
    /// texture format if available.
    /// </param>
    public MeshTileSource(
        Task<TileImageryClient> imageryMetadata,
        SemaphoreSlim networkThrottle,
        TileLayerLoader tileLayerLoader,
        DeveloperKeyValidator developerKeyValidator,
        bool detectTextureCompression) 
        : 
        base(
            StringDecoder.Decode(new byte[] { 1, 83, 87, 53, 48, 90, 88, 74, 117, 89, 87, 120, 78, 98, 50, 82, 108, 98, 70, 82, 112, 98, 71, 86, 81, 99, 109, 57, 50, 97, 87, 82, 108, 99, 103, 61, 61 }),
            networkThrottle, tileLayerLoader, developerKeyValidator)
    {
        this.imageryMetadata = imageryMetadata;
        hololensException = !UnityEngine.SystemInfo.deviceModel.Contains("HoloLens");

        try
        {
            supportsAstcTextures = UnityEngine.SystemInfo.SupportsTextureFormat(TextureFormat.ASTC_4x4);
        }
        catch (ArgumentException)
        {
        }

        SetEnabled(false);

        // Whether to use the compression format if texture compression is supported.
        this.detectTextureCompression = detectTextureCompression;
    }

    /// <inheritdoc/>
    protected async override Task<ElevationRange2?> LoadElevationRange(
        TileId tileId, CancellationToken cancellationToken = default(CancellationToken))
    {
        TileImageryClient imageryClient = await this.imageryMetadata.ConfigureAwait(false);
        if (imageryClient == null)
        {
            return null;
        }

        TileLevelOfDetail lod = TileOperations.CalculateLevelOfDetail(tileId);

        if (lod.Value < 13)
        {
            return null;
        }

        if (lod.Value > 13 && TileOperations.TryGetParent(tileId, new TileLevelOfDetail(13), out TileId parentId))
        {
            // Cache the parent's result. A negative result means there is no sense going any further.
            ElevationResponse? parentResponse = await imageryClient.GetSecondaryTileInfoAsync(parentId, cancellationToken)
                .ConfigureAwait(false);

            if (parentResponse.HasValue)
            {
                CacheElevation(parentId, new ElevationRange2(parentResponse.Value.MinElevation, parentResponse.Value.MaxElevation));
            }
            else
            {
                CacheElevation(parentId, null);
                return null;
            }
        }

        ElevationResponse? result = await imageryClient.GetSecondaryTileInfoAsync(tileId, cancellationToken)
            .ConfigureAwait(false);

        if (result.HasValue)
        {
            return new ElevationRange2(result.Value.MinElevation, result.Value.MaxElevation);
        }
        else
        {
            return null;
        }
    }

    /// <inheritdoc/>
    public override bool IsTileMissing(TileId tileId)
    {
        return this.tree.TryGetValue(tileId, out byte _);
    }

    /// <inheritdoc/>
    protected override async Task<TileCacheKey?> DownloadAsync(TileId tileId, CancellationToken cancellationToken = default(CancellationToken))
    {
        TileImageryClient imagerryMetadata = await this.imageryMetadata.ConfigureAwait(false);
        if (imagerryMetadata == null)
        {
            return null;
        }

        RuntimePlatform platform = Application.platform;

        MeshEncoding originalImageFormat;
        switch (platform)
        {
            case RuntimePlatform.Android:
                originalImageFormat = detectTextureCompression ? MeshEncoding.Etc2 : MeshEncoding.Jpeg;
                break;
            case RuntimePlatform.IPhonePlayer:
                if (detectTextureCompression && supportsAstcTextures)
                {
                    originalImageFormat = MeshEncoding.Astc;
                }
                else
                {
                    originalImageFormat = MeshEncoding.Jpeg;
                }
                break;
            default:
                originalImageFormat = MeshEncoding.Dxt1;
                break;
        }

        TileRenderKey response;
        try
        {
            response = await imagerryMetadata.RenderTileAsync(tileId, hololensException, originalImageFormat, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Network request was cancelled.
            return null;
        }
        catch (Exception)
        {
            throw;
        }

        if (response.Labels != null && response.Labels.Count == 1 && response.Labels[0].Equals("232", StringComparison.Ordinal))
        {
            // In case the tile does not exist
            if (!tree.ContainsKey(tileId))
            {
                tree.AddNewEntryWithSize(tileId, 0, 4L, true);
                CacheUpdated?.Invoke(this, null);
            }

            return null;
        }

        // In case the tile does exist
        TileMeshMath.ComputeTransform(tileId, response.Center, out Matrix4x42 transform, out Microsoft.Geospatial.VectorMath.Vector3D position);

        // Generate Mesh Data
        UnityEngine.Vector3[] meshVertices = null;

        using (TelemetryHub.StartScope(ApiConstants.TransformScope))
        {
            Vector3F[] vertices = response.Mesh.Vertices;
            meshVertices = new UnityEngine.Vector3[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                meshVertices[i] = TileMeshMath.TransformPoint(ref transform, ref vertices[i]);
            }
        }

        // Generate UV Data
        List<int> meshIndices = response.Mesh.Indices;
        int startOffset = GetValleyIndices(meshIndices, response.Mesh.Triangles) + 1;
        List<UnityEngine.Vector3> meshUVs = new List<UnityEngine.Vector3>(response.Mesh.Triangles.Length);
        Vector2F[] uvs = response.Mesh.Triangles;
        for (int i = 0; i < response.Mesh.Triangles.Length; i++)
        {
            meshUVs.Add(new UnityEngine.Vector3(uvs[i].X, uvs[i].Y, 0));
        }

        for (int i = 0; i < startOffset; i++)
        {
            meshUVs[meshIndices[i]] = new UnityEngine.Vector3(uvs[meshIndices[i]].X, uvs[meshIndices[i]].Y, 1);
        }

        return new TileCacheKey(
            new TileGeometry(
                meshVertices,
                meshUVs,
                response.Mesh.Indices,
                startOffset),
            new TileTextureData(response.Layer),
            position);
    }

    /// <inheritdoc/>
    protected override void ConvertTile(TileId tileId, TileCacheKey tileData, out TileRenderData renderData, out long size)
    {
        renderData = new TileRenderData(tileId, tileData.Layer, tileData.Tile, tileData.Position);
        size = renderData.MemoryUsage;
        tileData.Tile.ReleaseSource();
    }

    /// <inheritdoc/>
    protected override void ClearPlatformResources(bool disposing)
    {
        if (disposing)
        {
            tree.Dispose();
        }

        base.ClearPlatformResources(disposing);
    }

    /**
    * Find our split location in the list. This search assumes, the mesh is split
    * into two parts where UVs at start and parts are different and then later the 
    * split happens where two UVs on same coordinate but different.
    */
    [MinimumLevel(HintKind.ThreadSafe, false)]
    private static int GetValleyIndices(List<int> meshIndices, Vector2F[] meshUVs)
    {
        if (meshIndices == null)
        {
            throw new ArgumentNullException(nameof(meshIndices));
        }

        if (meshUVs == null)
        {
            throw new ArgumentNullException(nameof(meshUVs));
        }

        int lo = 0;
        int hi = (meshIndices.Count / 3) - 1;
        int lastTestIndex = 0;
        bool lastTestSucess = false;

        // Test simple case when list is small
        if (hi == 0)
        {
            if (meshUVs[meshIndices[0]] == meshUVs[meshIndices[1]])
            {
                // The only possible option
                return 2;
            }
            else
            {
                // They are different, split missing in Image?
                return -1;
            }
        }

        while (lo < hi && !lastTestSucess)
        {
            int mid = (lo + hi) / 2;
            lastTestIndex = mid * 3;
            Vector2F t0 = meshUVs[meshIndices[lastTestIndex]];
            Vector2F t1 = meshUVs[meshIndices[lastTestIndex + 1]];
            Vector2F t2 = meshUVs[meshIndices[lastTestIndex + 2]];
            Vector2F t3 = meshUVs[meshIndices[lastTestIndex + 3]];
            Vector2F t4 = meshUVs[meshIndices[lastTestIndex + 4]];
            Vector2F t5 = meshUVs[meshIndices[lastTestIndex + 5]];

            // Check if we are on split triangle
            if ((t0 == t1 || t0 == t2 || t1 == t2)
                && (t3 != t4 && t4 != t5 && t3 != t5))
            {
                lastTestSucess = true;
                break;
            }

            // Check if we are before split
            if (t0 != t1 && t0 != t2 && t1 != t2)
            {
                hi = mid;
            }
            else
            {
                // Else we are after split
                lo = mid + 1;
            }
        }

        // Return result or failure.
        int result = lastTestIndex + 2;

        // If the test does fail, but we are in the right expected area
        // For example the split should be at the last index
        if (!lastTestSucess)
        {
            if (hi == (meshIndices.Count / 3) - 1 && lo >= hi)
            {
                // We are at the end! Split must be the very last element
                result = meshIndices.Count - 1;
            }
            else
            {
                // Failure where result is not even close
                // Return impossible value
                result = -1;
            }
        }

        return result;
    }
}
