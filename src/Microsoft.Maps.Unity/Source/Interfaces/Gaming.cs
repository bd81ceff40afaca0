/*
 * Turns tile geometry and texture data into Unity objects. BuildMesh creates a named mesh from
 * vertices, triangles and UVs, records vertex and index counts in a MeshCounts value, can
 * recalculate normals inside a telemetry scope, uploads the mesh, and then asks TileTextureFactory
 * for the tile texture. MeshCounts turns those counts into a byte estimate for the selected vertex
 * channels.
 */
using Microsoft.Geospatial;
using UnityEngine;

internal struct MeshCounts
{
    private int vertexCount;
    private int indexCount;

    public int VertexCount
    {
        readonly get => vertexCount;
        set => vertexCount = value;
    }

    public int IndexCount
    {
        readonly get => indexCount;
        set => indexCount = value;
    }

    public long EstimateBytes(bool position, bool color, bool uv)
    {
        // Floats per vertex are 3 for position, 2 for color and 3 for UV. With position and color,
        // 1000 vertices and 3000 indices give 1000*4*5 + 3000*4 = 32000 bytes.
        var vertexFloatCount = (position ? 3 : 0) + (color ? 2 : 0) + (uv ? 3 : 0);
        return VertexCount * sizeof(float) * vertexFloatCount + IndexCount * sizeof(uint);
    }

    public static long ExtraBytes => sizeof(int) * 2;
}

internal static class TileMeshBuilder
{
    internal static void BuildMesh(TileId tileId, TileGeometry geometry, TileTextureData textureData, bool recalculateNormals, bool keepBuffersForModifications, int meshHierarchyLevel,
        HideFlags flags, out Mesh mesh, out MeshCounts counts, out Texture2D texture, out long imageSize)
    {
        mesh = new Mesh
        {
            name = tileId.ToString(),
            vertices = geometry.Vertices,
        };

        mesh.SetTriangles(geometry.Triangles, 0);
        mesh.SetUVs(0, geometry.Uvs);

        var temp = new MeshCounts();
        temp.VertexCount = geometry.Vertices.Length;
        temp.IndexCount = geometry.Triangles.Count;
        counts = temp;

        if (recalculateNormals)
        {
            using (TelemetryHub.StartScope(ApiConstants.RecalculateNormalsScope))
            {
                mesh.RecalculateNormals();
            }
        }

        // Passing true releases the CPU-side copy and makes the mesh unreadable afterward.
        mesh.UploadMeshData(!keepBuffersForModifications);

        texture = TileTextureFactory.CreateTileTexture(tileId, textureData, flags, meshHierarchyLevel, false);

        imageSize = textureData.ByteSize;
        // For DXT1 on Android and iOS, the reported size is width*height*3 instead of the data
        // length, so a 256x256 tile counts 196608 bytes.
        if (textureData.Format == TextureFormat.DXT1)
        {
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                imageSize = textureData.Width * textureData.Height * 3;
            }
        }
    }
}
