using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Example;
using Microsoft.Geospatial;
using Microsoft.Maps.Unity;
using UnityEngine;
using Xunit;

/// <summary> Scenes share MapSession.ServiceAddress and the log: these tests run alone, after the parallel ones. </summary>
[CollectionDefinition("MapSession", DisableParallelization = true)]
public class MapSessionCollection
{
}

/// <summary> The map renderer and its tile layers in a scene run frame by frame against the example's stand-in service, and the render helpers. </summary>
[Collection("MapSession")]
public class RendererTests
{
    private static readonly LatLon Seattle = new LatLon(47.6, -122.3);
    private const string InvalidKey = "The MapSession's developer key is invalid. Provide a valid key in the MapSession inspector.";

    /// <summary> Sends Update until, after a frame, the condition holds (at most 60 s). </summary>
    private static void RunUntil(GameObject map, Func<bool> done)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(60);
        do
        {
            map.SendMessage("Update");
            Thread.Sleep(10);
        }
        while (!done() && DateTime.UtcNow < end);
    }

    private static bool AllTexturesLoaded(MapRendererBase renderer)
    {
        var targets = new List<TextureTileTarget>();
        return renderer.VisibleTileIds.Count > 0 && renderer.VisibleTileIds.All(tileId =>
        {
            renderer.TileLayerLoader.UpdateTexture(tileId, null, targets);
            return targets.Count > 0 && targets.All(t => t.SourceTileId == tileId);
        });
    }

    private static bool AllElevationLoaded(MapRendererBase renderer)
    {
        var loaded = renderer.TileLayerLoader.GetTileInfos(renderer.MercatorBoundingBox).Select(e => e.Tile()).ToList();
        return renderer.VisibleTileIds.Count > 0 && renderer.VisibleTileIds.All(loaded.Contains);
    }

    private static GameObject CustomMap(string key, out MapRendererBase renderer)
    {
        var map = new GameObject("Map");
        map.AddComponent<MapSession>().DeveloperKey = key;
        renderer = map.AddComponent<MapRendererBase>();
        renderer.Center = Seattle;
        renderer.ZoomLevel = 11f;
        map.AddComponent<CheckerTextureTileLayer>();
        map.AddComponent<RampElevationTileLayer>();
        map.SendMessage("Start");
        return map;
    }

    // The default layers' imagery, elevation and models come from the stand-in and are applied beside the custom layers
    // (whose elevation covers only level 11 and finer); the loader answers for the tiles.
    [Fact]
    public void DefaultLayersLoadFromTheServiceBesideTheCustomLayers()
    {
        using (var service = new StandInService())
        {
            var map = Scene.Build(service.Key, Seattle, 11f);
            var renderer = map.GetComponent<MapRendererBase>();
            var targets = new List<TextureTileTarget>();
            RunUntil(map, () => AllElevationLoaded(renderer) && renderer.TileLayerLoader.GetTileInfos(renderer.MercatorBoundingBox).Count > 9 && renderer.VisibleTileIds.All(tileId =>
            {
                renderer.TileLayerLoader.UpdateTexture(tileId, null, targets);
                return targets.Count == 2;
            }));

            renderer.TileLayerLoader.UpdateTexture(renderer.VisibleTileIds[0], null, targets);
            Assert.Equal(StandInService.Png, targets[0].Texture.GetRawTextureData());
            Assert.Equal(TextureFormat.RGBA32, targets[1].Texture.format);
            Assert.True(renderer.TileLayerLoader.TryGetTileInfo(renderer.VisibleTileIds[0], out TextureTileEntry elevation));
            Assert.Equal((renderer.VisibleTileIds[0], RampElevationTileLayer.Size), (elevation.Tile(), elevation.Texture().width));
            TextureTileEntry fill = renderer.TileLayerLoader.GetTileInfos(renderer.MercatorBoundingBox).First(e => e.Tile().CalculateLevelOfDetail().Value == 10);
            Assert.Equal((2, 100f, 300f), (fill.Texture().width, fill.MinHeight(), fill.HeightRange()));
            Assert.True(renderer.TileLayerLoader.CachedTileCount() > renderer.VisibleTileIds.Count);
            Assert.False(renderer.TileLayerLoader.TryGetTileEntry(renderer.VisibleTileIds[0], out _, out _));

            // At level 13 the service has models: each visible tile gets its mesh and DXT1 texture. The one under the centre
            // shares its 5 vertices among 5 triangles and splits after the third (index 9): the vertices of the triangles
            // before the split are flagged 1 in their texture coordinates' z.
            var centre = new TileId(Seattle, new TileLevelOfDetail(13));
            var uvs = new[] { new Vector2F(0, 0), new Vector2F(0, 0), new Vector2F(1, 0), new Vector2F(0, 1), new Vector2F(1, 1) };
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(service.DataFolder, "model/12/3dv3/" + centre.ToKey()), ClientsTests.Model(
                new Frame(Frame.FrameFlags.None, Frame.FrameKind.Texture, ClientsTests.Native(ClientsTests.RedPkm), null), uvs, new List<int> { 0, 1, 2, 0, 1, 3, 1, 0, 3, 2, 3, 4, 0, 2, 4 }));
            renderer.ZoomLevel = 13f;
            TileRenderData model = null;
            RunUntil(map, () => renderer.VisibleTileIds.All(tileId => renderer.TileLayerLoader.TryGetTileEntry(tileId, out model, out _)));
            Assert.Equal((3, TextureFormat.DXT1, 30f), (model.Mesh.vertices.Length, model.Texture.format, model.Bounds.size.z));
            Assert.True(renderer.TileLayerLoader.TryGetTileEntry(centre, out model, out _));
            Assert.Equal(new[] { 1f, 1f, 1f, 1f, 0f }, model.Mesh.uv.Select(uv => uv.z));
            UnityEngine.Object.Destroy(map);
        }
    }

    // Custom layers register with the renderer when Unity wakes them, their tiles load, and a destroyed layer unregisters.
    [Fact]
    public void CustomLayersRegisterLoadAndUnregister()
    {
        using (var service = new StandInService())
        {
            var map = CustomMap(service.Key, out MapRendererBase renderer);
            var checker = map.GetComponent<CheckerTextureTileLayer>();
            Assert.True(renderer.TextureTileLayers.Contains(checker));
            Assert.True(renderer.ElevationTileLayers.Contains(map.GetComponent<RampElevationTileLayer>()));

            RunUntil(map, () => AllTexturesLoaded(renderer) && AllElevationLoaded(renderer));
            Assert.Equal(9, renderer.VisibleTileIds.Count);
            Assert.True(AllTexturesLoaded(renderer));
            TextureTileEntry entry = renderer.TileLayerLoader.GetTileInfos(renderer.MercatorBoundingBox).Last();
            Assert.InRange(entry.MinHeight(), 630f, 650f);
            Assert.Equal(RampElevationTileLayer.Size, entry.Texture().width);

            UnityEngine.Object.Destroy(checker);
            Assert.False(renderer.TextureTileLayers.Contains(checker));
            var targets = new List<TextureTileTarget>();
            RunUntil(map, () =>
            {
                renderer.TileLayerLoader.UpdateTexture(renderer.VisibleTileIds[0], null, targets);
                return targets.Count == 0;
            });
            Assert.Empty(targets);
            UnityEngine.Object.Destroy(map);
        }
    }

    // Moving the view loads the new view's tiles, drops old ones from a cache over budget, and raises MapPropertiesChanged.
    [Fact]
    public void MovingTheViewLoadsNewTilesAndEvictsOld()
    {
        using (var service = new StandInService())
        {
            var map = CustomMap(service.Key, out MapRendererBase renderer);
            int raised = 0;
            renderer.MapPropertiesChanged += (sender, e) => raised++;

            // A cache component that wakes after the first frame made the caches, then refreshed: room for 12 elevation tiles, fewer than both views ask for.
            map.SendMessage("Update");
            map.AddComponent<SizedCache>().Resize(12 * 17 * 17 * 4);

            RunUntil(map, () => AllElevationLoaded(renderer));
            Assert.Equal(1, raised);
            List<TileId> before = renderer.VisibleTileIds.ToList();

            // The two views make 18 elevation tiles: the cache ends full, with the new view's.
            renderer.Center = new LatLon(-33.9, 18.4);
            RunUntil(map, () => AllTexturesLoaded(renderer) && AllElevationLoaded(renderer) && renderer.TileLayerLoader.CachedTileCount() == 12);
            Assert.Equal(2, raised);
            Assert.Empty(before.Intersect(renderer.VisibleTileIds));
            Assert.True(AllElevationLoaded(renderer));
            Assert.Equal(12, renderer.TileLayerLoader.CachedTileCount());
            UnityEngine.Object.Destroy(map);
            CacheManager.ConfigureQueryCacheSize(ChunkMap<object, object>.DefaultMaxSize);
        }
    }

    // A map destroyed right after it starts, before its session can have answered, throws nothing.
    [Fact]
    public void AMapDestroyedWhileItsSessionStartsThrowsNothing()
    {
        using (var service = new StandInService())
        {
            var map = CustomMap(service.Key, out _);
            map.SendMessage("Update");
            map.SendMessage("Update");
            UnityEngine.Object.Destroy(map);
        }
    }

    // A key the service refuses: the invalid-key error is logged, the default layers load nothing, the custom ones load.
    [Fact]
    public void RefusedKeyLogsTheErrorAndOnlyCustomLayersLoad()
    {
        var errors = new List<string>();
        Application.LogCallback log = (text, stack, type) => { if (type == LogType.Error) { lock (errors) { errors.Add(text); } } };
        Application.logMessageReceived += log;
        try
        {
            using (var service = new StandInService())
            {
                var map = Scene.Build("made-up-" + service.Key, Seattle, 11f);
                var renderer = map.GetComponent<MapRendererBase>();
                RunUntil(map, () => AllTexturesLoaded(renderer) && AllElevationLoaded(renderer) && errors.Contains(InvalidKey));
                Assert.Contains(InvalidKey, errors);

                var targets = new List<TextureTileTarget>();
                renderer.TileLayerLoader.UpdateTexture(renderer.VisibleTileIds[0], null, targets);
                Assert.Equal(TextureFormat.RGBA32, Assert.Single(targets).Texture.format);
                Assert.All(renderer.TileLayerLoader.GetTileInfos(renderer.MercatorBoundingBox), e => Assert.Equal(RampElevationTileLayer.Size, e.Texture().width));
                Assert.False(renderer.TileLayerLoader.TryGetTileEntryOnly(renderer.VisibleTileIds[0], out _));
                UnityEngine.Object.Destroy(map);
            }
        }
        finally
        {
            Application.logMessageReceived -= log;
        }
    }

    // A map without a MapSession logs the missing-key warning.
    [Fact]
    public void AMapWithoutASessionWarnsOfTheMissingKey()
    {
        var warnings = new List<string>();
        Application.LogCallback log = (text, stack, type) => { if (type == LogType.Warning) { lock (warnings) { warnings.Add(text); } } };
        Application.logMessageReceived += log;
        try
        {
            var map = new GameObject("Map");
            map.AddComponent<MapRendererBase>();
            Assert.Contains("The MapSession's developer key is missing. Provide a key in the MapSession inspector.", warnings);
            UnityEngine.Object.Destroy(map);
        }
        finally
        {
            Application.logMessageReceived -= log;
        }
    }

    private sealed class SizedCache : MapDataCacheBase
    {
        private long size = 300L * 1024 * 1024;

        protected override long ComputeCacheSizeInBytes() => size;

        public void Resize(long bytes)
        {
            size = bytes;
            Refresh();
        }
    }

    // A cache component's size reaches the cache budget; a second one logs the warning.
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
            first.AddComponent<SizedCache>();
            Assert.Equal(300L * 1024 * 1024, CacheManager.QueryCacheSize);
            Assert.DoesNotContain(warnings, w => w.StartsWith("Multiple MapDataCache"));
            second.AddComponent<SizedCache>();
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

    // The render helpers on a loaded tile: its texture drawn on a child through the UV transform, a mesh built with
    // its texture data, an image texture, and the clipping box set on a material.
    [Fact]
    public void RenderHelpersBuildMeshTextureAndClipping()
    {
        using (var service = new StandInService())
        {
            var map = CustomMap(service.Key, out MapRendererBase renderer);
            RunUntil(map, () => AllTexturesLoaded(renderer));
            TileId loaded = renderer.VisibleTileIds[0];
            TileId child = loaded.GetChild(TileQuadrant.Southeast);
            var targets = new List<TextureTileTarget>();
            renderer.TileLayerLoader.UpdateTexture(child, null, targets);
            Assert.Equal(loaded, targets[0].SourceTileId);
            Assert.True(child.TryGetUvTransform(targets[0].SourceTileId, out float scale, out Vector2 origin));
            Assert.Equal(0.5f, scale);
            Assert.Equal(0.5f, origin.x);

            byte[] pixels = targets[0].Texture.GetRawTextureData();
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

            map.transform.position = new Vector3(1, 2, 3);
            map.transform.localScale = new Vector3(2, 1, 2);
            var material = new Material();
            new ClippingVolume(map.transform, new Vector2(1, 1), 0.5f).ApplyToMaterial(material, new Vector3(5, 0, 0), 1f, new Color(1, 1, 1, 1), false);
            Assert.Equal(3f, material.GetVector(Shader.PropertyToID("_ClippingVolumePosition")).z);
            Assert.Equal(-1f, material.GetVectorArray(Shader.PropertyToID("_ClippingVolumeNormals"))[0].x);
            Assert.Equal(0.5f, material.GetVector(Shader.PropertyToID("_ClippingVolumeSize")).z);
            UnityEngine.Object.Destroy(map);
        }
    }

    // Zoomed out below level 2 the view stops at the world's poles and shows the four level-1 tiles, south and north of the equator.
    [Fact]
    public void ZoomedOutViewStaysInsideTheWorld()
    {
        using (var service = new StandInService())
        {
            var map = CustomMap(service.Key, out MapRendererBase renderer);
            renderer.Center = new LatLon(-33.87, 151.21);
            renderer.ZoomLevel = 1.5f;
            RunUntil(map, () => AllTexturesLoaded(renderer));
            Assert.Equal(4, renderer.VisibleTileIds.Count);
            Assert.True(AllTexturesLoaded(renderer));
            renderer.Center = Seattle;
            map.SendMessage("Update");
            Assert.Equal(4, renderer.VisibleTileIds.Count);
            UnityEngine.Object.Destroy(map);
        }
    }
}
