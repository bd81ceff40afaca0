/*
 * Wraps one rendered map tile. The constructor builds its Unity mesh and texture through
 * TileMeshBuilder, keeps the source vertices and triangles in a buffer set, and copies the mesh
 * bounds. Memory use is estimated from the recorded mesh counts and image size. ReleaseResources
 * must be called when the tile is discarded, because both Unity objects are created with
 * HideAndDontSave and so are not unloaded with the scene.
 */
using Microsoft.Geospatial;
using Microsoft.Geospatial.VectorMath;
using UnityEngine;

internal class TileRenderData
{
    private Mesh mesh;
    private Texture2D color;
    private readonly TileBuffers buffers;
    private readonly TileId tileId;
    private readonly MercatorBoundingBox boundingBox;
    private readonly Vector3D center;
    private readonly Bounds meshBounds;
    private MeshCounts meshCounts;
    private readonly long imageByteCounts;

    internal Mesh Mesh => mesh;
    internal Texture2D Texture => color;
    internal TileBuffers Buffers => buffers;
    internal TileId TileId => tileId;
    internal MercatorBoundingBox MercatorBounds => boundingBox;
    internal Vector3D Center => center;
    internal Bounds Bounds => meshBounds;
    /// <summary>
    /// Adds a position-plus-color mesh estimate, a position-only estimate, the image byte count and
    /// fixed overheads; for 100 vertices and 300 indices the first term is 100*4*5 + 300*4 = 3200.
    /// </summary>
    internal long MemoryUsage => meshCounts.EstimateBytes(true, true, false) +
        imageByteCounts +
        128L +
        meshCounts.EstimateBytes(true, false, false) +
        8L +
        48L +
        MeshCounts.ExtraBytes +
        8L;

    internal TileRenderData(TileId key, TileGeometry meshData, TileTextureData imageData, Vector3D center)
    {
        this.tileId = key;
        this.boundingBox = TileOperations.ToMercatorBoundingBox(key);

        // Normals are not recalculated and CPU mesh buffers are not kept, so the mesh is
        // unreadable after this call; 4 becomes the texture's anisotropic level.
        TileMeshBuilder.BuildMesh(key, meshData, imageData, false, false, 4, HideFlags.HideAndDontSave, out this.mesh, out this.meshCounts, out this.color, out imageByteCounts);

        this.buffers = new TileBuffers
        {
            Triangles = meshData.Triangles,
            Vertices = meshData.Vertices,
            DetailLevel = meshData.DetailLevel,
        };

        this.center = center;
        // Bounds is a struct copy, so it stays valid after ReleaseResources nulls the mesh.
        this.meshBounds = mesh.bounds;
    }

    internal void ReleaseResources()
    {
        UnityEngine.Object.DestroyImmediate(mesh);
        mesh = null;

        UnityEngine.Object.DestroyImmediate(color);
        color = null;
    }
}
