using System.Collections.Generic;
using Microsoft.Geospatial;
using Microsoft.Maps.Unity;
using UnityEngine;
using Xunit;

/// <summary> The map renderer, its tile layers and render helpers. </summary>
[Collection("MapSession")]
public class RendererTests
{
    private sealed class FixedCache : MapDataCacheBase
    {
        protected override long ComputeCacheSizeInBytes() => 300L * 1024 * 1024;
    }

    // Job 5: a cache component's size reaches the cache budget; a second one logs the warning.
    [Fact]
    public void MapDataCacheSetsTheBudgetAndWarnsWhenTwo()
    {
        var warnings = new List<string>();
        Application.LogCallback log = (text, stack, type) => { if (type == LogType.Warning) warnings.Add(text); };
        Application.logMessageReceived += log;
        var first = new GameObject("Cache1");
        var second = new GameObject("Cache2");
        try
        {
            first.AddComponent<FixedCache>();
            Assert.Equal(300L * 1024 * 1024, CacheManager.QueryCacheSize);
            Assert.DoesNotContain(warnings, w => w.StartsWith("Multiple MapDataCache"));
            second.AddComponent<FixedCache>();
            Assert.Contains(warnings, w => w.StartsWith("Multiple MapDataCache"));
        }
        finally
        {
            Application.logMessageReceived -= log;
            UnityEngine.Object.Destroy(first);
            UnityEngine.Object.Destroy(second);
            CacheManager.ConfigureQueryCacheSize(ChunkMap<object, object>.DefaultMaxSize);
        }
    }

    // Job 6: the render helpers: a child tile drawn from its parent's texture through the UV transform, a mesh built with
    // texture data, an image texture, and the clipping box set on a material.
    [Fact]
    public void RenderHelpersBuildMeshTextureAndClipping()
    {
        TileId parent = TileId.Parse("0212300213");
        TileId child = parent.GetChild(TileQuadrant.Southeast);
        Assert.True(child.TryGetUvTransform(parent, out float scale, out Vector2 origin));
        Assert.Equal(0.5f, scale);
        Assert.Equal(0.5f, origin.x);

        var pixels = new byte[8 * 8 * 4];
        pixels[5] = 7;
        var geometry = new TileGeometry(
            new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 0, 1), new Vector3(0, 0, 1) },
            new List<Vector3> { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0) },
            new List<int> { 0, 2, 1, 0, 3, 2 }, 0);
        TileMeshBuilder.BuildMesh(child, geometry, new TileTextureData(TextureFormat.RGBA32, pixels, 8, 8, 1), true, false, 2, HideFlags.HideAndDontSave,
            out Mesh mesh, out MeshCounts counts, out Texture2D texture, out long imageSize);
        Assert.Equal(4, counts.VertexCount);
        Assert.Equal(6, mesh.triangles.Length);
        Assert.Equal(1f, mesh.normals[0].y, 3);
        Assert.Equal(new Vector3(1, 0, 1).ToString(), mesh.bounds.size.ToString());
        Assert.Equal(pixels, texture.GetRawTextureData());
        Assert.Equal(pixels.Length, imageSize);

        byte[] png = { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 2, 0, 0, 0, 3, 8, 6, 0, 0, 0 };
        Texture2D image = TileTextureFactory.CreateTextureFromImage(child, new RawTileData { Bytes = png }, true, false, true, HideFlags.None);
        Assert.Equal(2, image.width);
        Assert.Equal(3, image.height);
        Assert.Equal(FilterMode.Trilinear, image.filterMode);

        var plane = new GameObject("Plane");
        plane.transform.position = new Vector3(1, 2, 3);
        plane.transform.localScale = new Vector3(2, 1, 2);
        var material = new Material();
        new ClippingVolume(plane.transform, new Vector2(1, 1), 0.5f).ApplyToMaterial(material, new Vector3(5, 0, 0), 1f, new Color(1, 1, 1, 1), false);
        Assert.Equal(3f, material.GetVector(Shader.PropertyToID("_ClippingVolumePosition")).z);
        Assert.Equal(-1f, material.GetVectorArray(Shader.PropertyToID("_ClippingVolumeNormals"))[0].x);
        Assert.Equal(0.5f, material.GetVector(Shader.PropertyToID("_ClippingVolumeSize")).z);
        UnityEngine.Object.Destroy(plane);
    }
}
