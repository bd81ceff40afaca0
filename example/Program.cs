// Does Unity's part for the map: starts the stand-in map service with a data folder, builds a scene (map session,
// renderer, default and custom tile layers), calls the components' lifecycle methods as Unity would (Awake and OnEnable
// when a component is added, then Start, then Update each frame, then the continuations posted to the main thread) until
// the tile loader is idle (and the labels are shown), and prints what loaded.
// Usage: dotnet run --project example [-- --bad-key]
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Microsoft.Geospatial;
using Microsoft.Maps.Unity;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (var service = new StandInService())
            {
                Console.WriteLine("Stand-in map service on " + service.Host.BaseAddress + " serving " + service.DataFolder);
                SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
                var map = Scene.Build(args.Contains("--bad-key") ? "not-" + service.Key : service.Key, new LatLon(47.6, -122.3), 11f);
                MapLabelLayer labels = Scene.AddLabelLayer(map);
                int frames = Scene.RunUntilIdle(map, TimeSpan.FromSeconds(60));
                Console.WriteLine("Loader idle after " + frames + " frames.");
                Scene.RunUntil(map, () => Scene.ShownLabels(labels).Any(), TimeSpan.FromSeconds(args.Contains("--bad-key") ? 1 : 10));
                Scene.Print(map.GetComponent<MapRendererBase>());
                Scene.PrintLabels(labels);

                // Zoom in to the level where the service has 3D models.
                map.GetComponent<MapRendererBase>().ZoomLevel = 13f;
                frames = Scene.RunUntilIdle(map, TimeSpan.FromSeconds(60));
                Console.WriteLine();
                Console.WriteLine("Zoomed in; loader idle after " + frames + " frames.");
                Scene.Print(map.GetComponent<MapRendererBase>());
                UnityEngine.Object.Destroy(map);
            }

            return 0;
        }
    }

    /// <summary> The scene and the frame loop, as Unity runs them. </summary>
    public static class Scene
    {
        /// <summary> A GameObject with the map session, the renderer and its layers. AddComponent sends Awake and OnEnable. </summary>
        public static GameObject Build(string developerKey, LatLon center, float zoomLevel)
        {
            // The thread that loads the scene is Unity's main thread.
            UnityTaskFactory.IsOnMainThread();
            var map = new GameObject("Map");
            map.AddComponent<MapSession>().DeveloperKey = developerKey;
            var renderer = map.AddComponent<MapRendererBase>();
            renderer.Center = center;
            renderer.ZoomLevel = zoomLevel;
            map.AddComponent<DefaultTextureTileLayer>();
            map.AddComponent<DefaultElevationTileLayer>();
            map.AddComponent<CheckerTextureTileLayer>();
            map.AddComponent<RampElevationTileLayer>();
            map.SendMessage("Start");
            return map;
        }

        /// <summary> A label layer beside the renderer, with a prefab whose labels grow from 1 at zoom level 5 to 3 at 15. </summary>
        public static MapLabelLayer AddLabelLayer(GameObject map)
        {
            var prefab = new GameObject("Label").AddComponent<MapLabel>();
            prefab.ScaleCurve = new AnimationCurve(new Keyframe(5f, 1f), new Keyframe(15f, 3f));
            var layer = map.AddComponent<MapLabelLayer>();
            layer.MapLabelPrefab = prefab;
            return layer;
        }

        /// <summary> Sends Update each frame (about 60 a second) until the renderer's tile loader is idle. </summary>
        public static int RunUntilIdle(GameObject map, TimeSpan timeout)
        {
            var renderer = map.GetComponent<MapRendererBase>();
            return RunUntil(map, () => renderer.TileLayerLoader.IsIdle(), timeout);
        }

        /// <summary> Sends Update each frame, then runs what was posted to the main thread, until done holds after a frame. </summary>
        public static int RunUntil(GameObject map, Func<bool> done, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            int frames = 0;
            do
            {
                map.SendMessage("Update");
                (SynchronizationContext.Current as MainThreadContext)?.RunPosted();
                frames++;
                Thread.Sleep(16);
            }
            while (!done() && DateTime.UtcNow < end);
            map.SendMessage("Update");
            return frames;
        }

        /// <summary> The labels the layer shows. </summary>
        public static IEnumerable<MapLabel> ShownLabels(MapLabelLayer layer)
        {
            return layer.GetLabelRoot().transform.GetComponentsInChildren<MapLabel>().Where(label => label.gameObject.activeInHierarchy);
        }

        public static void PrintLabels(MapLabelLayer layer)
        {
            List<MapLabel> shown = ShownLabels(layer).ToList();
            Console.WriteLine("Labels shown: " + shown.Count);
            foreach (MapLabel label in shown)
            {
                Console.WriteLine("  " + label.gameObject.name + " at " + label.transform.localPosition + ", scale " + label.transform.localScale.x.ToString("F2"));
            }
        }

        public static void Print(MapRendererBase renderer)
        {
            TileLayerLoader loader = renderer.TileLayerLoader;
            Console.WriteLine("View: zoom " + renderer.ZoomLevel + ", level " + renderer.TileLod.Value + ", " + renderer.VisibleTileIds.Count + " tiles: " + string.Join(" ", renderer.VisibleTileIds.Select(t => t.ToKey())));
            Console.WriteLine("Texture layers: " + string.Join(", ", Enumerable.Range(0, renderer.TextureTileLayers.Count).Select(i => renderer.TextureTileLayers[i].GetType().Name)));
            Console.WriteLine("Elevation layers: " + string.Join(", ", Enumerable.Range(0, renderer.ElevationTileLayers.Count).Select(i => renderer.ElevationTileLayers[i].GetType().Name)));

            var targets = new List<TextureTileTarget>();
            foreach (TileId tileId in renderer.VisibleTileIds)
            {
                loader.UpdateTexture(tileId, null, targets);
                Console.WriteLine("  textures of " + tileId.ToKey() + ": " + (targets.Count == 0 ? "none" : string.Join(", ", targets.Select(t =>
                    t.Texture.width + "x" + t.Texture.height + " " + t.Texture.format + " (" + t.Texture.GetRawTextureData().Length + " bytes" + (t.SourceTileId == tileId ? "" : ", from " + t.SourceTileId.ToKey()) + ")"))));
            }

            List<TextureTileEntry> elevation = loader.GetTileInfos(renderer.MercatorBoundingBox);
            Console.WriteLine("Elevation tiles in view: " + elevation.Count + " (" + loader.CachedTileCount() + " cached)");
            foreach (TextureTileEntry entry in elevation)
            {
                Console.WriteLine("  " + entry.Tile().ToKey() + ": " + entry.MinHeight().ToString("F0") + " m to " + (entry.MinHeight() + entry.HeightRange()).ToString("F0") + " m, heightmap " + entry.Texture().width + "x" + entry.Texture().height + " " + entry.Texture().format);
            }

            int models = 0;
            foreach (TileId tileId in renderer.VisibleTileIds)
            {
                if (loader.TryGetTileEntryOnly(tileId, out TileRenderData model))
                {
                    models++;
                    Console.WriteLine("  model " + model.TileId.ToKey() + ": " + model.Mesh.vertices.Length + " vertices, " + model.Mesh.triangles.Length / 3 + " triangles, texture " + model.Texture.width + "x" + model.Texture.height + " " + model.Texture.format + ", bounds size " + model.Bounds.size);
                }
            }
            Console.WriteLine("Model tiles in view: " + models);
        }
    }

    /// <summary>
    /// Unity's main-thread SynchronizationContext: what is posted to it runs in the frame loop, after Update.
    /// </summary>
    public sealed class MainThreadContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback Callback, object State)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));

        public void RunPosted()
        {
            while (posted.TryDequeue(out var item))
            {
                item.Callback(item.State);
            }
        }
    }
}
