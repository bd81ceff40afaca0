namespace Microsoft.Maps.Unity
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// The labels of the loaded tiles. Tiles are marked as loaded or unloaded as the loader reports them; the labels of a
    /// loaded tile are made from its features on the next <see cref="AddLabelsFromTile"/>, those of an unloaded tile are destroyed.
    /// </summary>
    internal class LabelCollection : IEnumerable<MapLabel>
    {
        private readonly Dictionary<TileKey, List<MapLabel>> labelsByTile = new Dictionary<TileKey, List<MapLabel>>();
        private readonly HashSet<TileKey> idsToSynchronize = new HashSet<TileKey>();

        public void AddIdToSynchronize(TileKey tileKey)
        {
            if (!labelsByTile.ContainsKey(tileKey))
            {
                idsToSynchronize.Add(tileKey);
            }
        }

        public void RemoveIdToSynchronize(TileKey tileKey)
        {
            idsToSynchronize.Remove(tileKey);
            if (labelsByTile.TryGetValue(tileKey, out List<MapLabel> labels))
            {
                labelsByTile.Remove(tileKey);
                Destroy(labels);
            }
        }

        /// <summary>
        /// Makes the labels of the tiles marked as loaded whose features are in featuresByTile: one instance of the prefab
        /// per feature, under the container, named after the feature and placed at its position.
        /// </summary>
        public void AddLabelsFromTile(ChunkMap<TileKey, List<MapFeature>> featuresByTile, GameObject tileContainer, MapLabel prefab)
        {
            var made = new List<TileKey>();
            foreach (TileKey tileKey in idsToSynchronize)
            {
                if (!featuresByTile.TryGetValue(tileKey, out List<MapFeature> features))
                {
                    continue;
                }

                var labels = new List<MapLabel>(features.Count);
                foreach (MapFeature feature in features)
                {
                    MapLabel label = Object.Instantiate(prefab, tileContainer.transform);
                    label.gameObject.name = feature.Name;
                    label.TileLevel = GridIds.GetLevelOfDetail(tileKey.QuadTileId);
                    label.PinnableCache.MercatorCoordinate = feature.Position;
                    label.gameObject.SetActive(false);
                    labels.Add(label);
                }
                labelsByTile.Add(tileKey, labels);
                made.Add(tileKey);
            }
            idsToSynchronize.ExceptWith(made);
        }

        public void Clear()
        {
            foreach (List<MapLabel> labels in labelsByTile.Values)
            {
                Destroy(labels);
            }
            labelsByTile.Clear();
            idsToSynchronize.Clear();
        }

        public IEnumerator<MapLabel> GetEnumerator()
        {
            foreach (List<MapLabel> labels in labelsByTile.Values)
            {
                foreach (MapLabel label in labels)
                {
                    yield return label;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private static void Destroy(List<MapLabel> labels)
        {
            foreach (MapLabel label in labels)
            {
                Object.Destroy(label.gameObject);
            }
        }
    }
}
