using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Example;
using Microsoft.Geospatial;
using Microsoft.Maps.Unity;
using UnityEngine;
using Xunit;

/// <summary> Map labels: the example's scene with a label layer, run frame by frame against the example's stand-in service. </summary>
[Collection("MapSession")]
public class LabelsTests
{
    /// <summary> The example's map over Seattle at zoom level 11 with a label layer, and Unity's main-thread context. </summary>
    private sealed class LabelScene : IDisposable
    {
        private readonly SynchronizationContext previous = SynchronizationContext.Current;
        public readonly StandInService Service = new StandInService();
        public readonly GameObject Map;
        public readonly MapRendererBase Renderer;
        public readonly MapLabelLayer Layer;

        public LabelScene(bool withPrefab = true)
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            Map = Scene.Build(Service.Key, new LatLon(47.6, -122.3), 11f);
            Renderer = Map.GetComponent<MapRendererBase>();
            Layer = Scene.AddLabelLayer(Map);
            if (!withPrefab)
            {
                Layer.MapLabelPrefab = null;
            }
        }

        public MapLabel Shown(string name) => Scene.ShownLabels(Layer).FirstOrDefault(label => label.gameObject.name == name);

        public bool RunUntil(Func<bool> done, double seconds = 60) => Scene.RunUntil(Map, done, TimeSpan.FromSeconds(seconds)) >= 0 && done();

        public void Dispose()
        {
            UnityEngine.Object.Destroy(Map);
            Service.Dispose();
            SynchronizationContext.SetSynchronizationContext(previous);
        }
    }

    // The features of the visible tiles become labels under the label root, at their positions in the map.
    [Fact]
    public void LabelsAppearForTheFeaturesOfTheVisibleTiles()
    {
        using (var scene = new LabelScene())
        {
            Assert.True(scene.RunUntil(() => scene.Shown("Seattle") != null && scene.Shown("Bellevue") != null));
            MapLabel seattle = scene.Shown("Seattle");
            Assert.Same(scene.Layer.GetLabelRoot().transform, seattle.transform.parent);
            MercatorBoundingBox box = scene.Renderer.MercatorBoundingBox;
            MercatorCoordinate at = new LatLon(47.6062, -122.3321).ToMercatorCoordinate();
            Assert.Equal((at.X - box.Center.X) / box.Width, seattle.transform.localPosition.x, 4);
            Assert.Equal((at.Y - box.Center.Y) / box.Height, seattle.transform.localPosition.z, 4);

            // A new language drops the features built in the old one, and the visible tiles load theirs again.
            var loader = (TileLayerLoader2)typeof(MapRendererBase).GetField("tileLayerLoader2", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scene.Renderer);
            Dictionary<TileKey, List<MapFeature>> english = loader.FeatureMap.GetKeys().ToDictionary(key => key, key => { loader.FeatureMap.TryGetValue(key, out var features); return features; });
            loader.Language = SystemLanguage.French;
            Assert.True(scene.RunUntil(() => english.Keys.All(key => loader.FeatureMap.TryGetValue(key, out var features) && features != english[key]), 10));
        }
    }

    // A label that leaves the view, or whose tile level is not the one the map lays out, is hidden and untracked;
    // the view moved back shows it again.
    [Fact]
    public void LabelsOutsideTheViewOrLevelAreHiddenAndShownAgain()
    {
        using (var scene = new LabelScene())
        {
            Assert.True(scene.RunUntil(() => scene.Shown("Seattle") != null));
            MapLabel seattle = scene.Shown("Seattle");
            scene.Renderer.Center = new LatLon(47.6, -122.1);
            scene.RunUntil(() => true);
            Assert.False(seattle.gameObject.activeSelf);
            Assert.Equal(HideFlags.HideInHierarchy, seattle.gameObject.hideFlags);
            Assert.False(seattle.PinnableCache.HasBeenFullyPositioned);
            Assert.NotNull(scene.Shown("Bellevue"));

            scene.Renderer.Center = new LatLon(47.6, -122.3);
            scene.RunUntil(() => true);
            Assert.True(seattle.gameObject.activeSelf);

            // Level 12 lays out the cells of level 12: Seattle's cell is kept while they load, hidden; Space Needle's shows.
            scene.Renderer.ZoomLevel = 12f;
            Assert.True(scene.RunUntil(() => scene.Shown("Space Needle") != null));
            Assert.False(seattle.gameObject.activeSelf);
            scene.Renderer.ZoomLevel = 11f;
            Assert.True(scene.RunUntil(() => scene.Shown("Seattle") != null && scene.Shown("Space Needle") == null));
        }
    }

    // A label's scale is its curve's value at the zoom level.
    [Fact]
    public void LabelsScaleWithZoomThroughTheirCurve()
    {
        using (var scene = new LabelScene())
        {
            Assert.True(scene.RunUntil(() => scene.Shown("Seattle") != null));
            Assert.Equal(2.2f, scene.Shown("Seattle").transform.localScale.x, 4);
            scene.Renderer.ZoomLevel = 11.5f;
            scene.RunUntil(() => true);
            Assert.Equal(2.3f, scene.Shown("Seattle").transform.localScale.y, 4);
        }
    }

    // Without a prefab the layer warns once and makes no label.
    [Fact]
    public void WithoutAPrefabTheWarningIsLoggedOnceAndNoLabelMade()
    {
        var warnings = new List<string>();
        Application.LogCallback log = (text, stack, type) => { if (type == LogType.Warning) warnings.Add(text); };
        Application.logMessageReceived += log;
        try
        {
            using (var scene = new LabelScene(false))
            {
                scene.RunUntil(() => false, 1.5);
                Assert.Single(warnings, "A MapLabel prefab has not been set on the MapLabelLayer.");
                Assert.Empty(scene.Layer.GetLabelRoot().transform.GetComponentsInChildren<MapLabel>());
            }
        }
        finally
        {
            Application.logMessageReceived -= log;
        }
    }

    // The layer disabled deactivates its label root; destroyed, it destroys the root and its labels.
    [Fact]
    public void DisabledThenDestroyedTheLayerDeactivatesThenDestroysItsRoot()
    {
        using (var scene = new LabelScene())
        {
            Assert.True(scene.RunUntil(() => scene.Shown("Seattle") != null));
            GameObject root = scene.Layer.GetLabelRoot();
            MapLabel seattle = scene.Shown("Seattle");
            scene.Layer.enabled = false;
            Assert.False(root.activeSelf);
            Assert.False(seattle.gameObject.activeInHierarchy);
            UnityEngine.Object.Destroy(scene.Layer);
            Assert.True(root == null);
            Assert.True(seattle == null);
        }
    }

    // A feature's label is its name in the map's culture, else its first name; a feature without a name gets no label.
    [Fact]
    public void FeatureNameIsTakenInTheCultureElseTheFirst()
    {
        var schema = SchemaModel.LoadSchema(new MemoryStream(LabelData.LabelSchema()), null);
        int cell = GridIds.GetGridId(47.6, -122.3, 10);
        var components = Primitive.Create();
        var entities = Entity.Create();
        for (int id = 1; id <= 2; id++)
        {
            components.Append(cell, id, 0);
            components.Geometry.AddType(GeometryKind.Point);
            components.Geometry.Points.Add(new GridCell(new LatLon(47.6, -122.3).ToMercatorCoordinate(), LabelData.GridContext(cell)));
            entities.Append(1, id, 0, 0);
            foreach (var (culture, name) in id == 1 ? new[] { (1036, "Seattle (fr)"), (1033, "Seattle") } : new (int, string)[0])
            {
                entities.Name.AddRole(10, new List<int> { culture });
                entities.Name.Names.AddKind(Category.EntityName);
                entities.Name.Names.Strings.Add(name);
            }
        }
        components.Finish();
        entities.Finish();
        byte[] componentBytes = LabelData.Written(components.WriteTo), entityBytes = LabelData.Written(entities.WriteTo);
        var records = EntityRecord.FromBytes(componentBytes, 0, componentBytes.Length, schema);
        var features = FeatureRecord.FromBytes(entityBytes, 0, entityBytes.Length, schema);
        var grid = new EntityGrid(new GridKey<Flag>(new TileKey(cell), 40, Flag.Set), null, features, records);

        MapFeature english = MapFeature.Create(records[0], new TileKey(cell), features[0], grid, 1033);
        Assert.Equal("Seattle", english.Name);
        Assert.Equal(47.6, english.Position.ToLatLon().LatitudeInDegrees, 4);
        Assert.Equal("Seattle (fr)", MapFeature.Create(records[0], new TileKey(cell), features[0], grid, 1031).Name);
        Assert.Null(MapFeature.Create(records[1], new TileKey(cell), features[1], grid, 1033));
    }
}
