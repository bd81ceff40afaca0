using System;
using System.Collections.Generic;

namespace Microsoft.Maps.Unity
{
    /// <summary>
    /// An ordered list of tile layers.
    /// </summary>
    [Serializable]
    public class TileLayerList<T> where T : TileLayer
    {
        private readonly List<T> layers = new List<T>();

        /// <summary>
        /// Gets the number of layers.
        /// </summary>
        public int Count => layers.Count;

        /// <summary>
        /// Gets the layer at the index.
        /// </summary>
        public T this[int index] => layers[index];

        /// <summary>
        /// Whether the list holds the layer.
        /// </summary>
        public bool Contains(T layer) => layers.Contains(layer);

        internal void AddLayer(T layer) => layers.Add(layer);

        internal void RemoveLayer(T layer) => layers.Remove(layer);

        internal void ClearLayers() => layers.Clear();

        internal void AddLayers(TileLayerList<T> other) => layers.AddRange(other.layers);
    }
}
