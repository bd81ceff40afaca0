using Microsoft.Geospatial;
using System;
using System.Threading;
using System.Threading.Tasks;

using UnityEngine;

namespace Microsoft.Maps.Unity
{
    /// <summary>
    /// Base class for layers that provide a texture for each map tile.
    /// </summary>
    public abstract class TextureTileLayer : TileLayer
    {
        /// <summary>
        /// Unity serialization writes the field directly and bypasses the setter's clamp. Range
        /// only limits the Inspector slider.
        /// </summary>
        [SerializeField]
        [Range(0f, 1f)]
        private float _opacity = 1f;
        /// <summary>
        /// Gets/Sets the opacity of the map tiles. It's between 0 and 1 with 1 being fully opaque.
        /// </summary>
        public float Opacity
        {
            get => _opacity;
            // Out-of-range values are clamped rather than rejected: 1.5 becomes 1 and -0.2 becomes
            // 0.
            set => _opacity = Mathf.Clamp01(value);
        }

        /// <summary>
        /// Get a texture to use for the given tile.
        /// </summary>
        public abstract Task<TextureTile?> GetTexture(TileId tileId, CancellationToken cancellationToken = default);

        protected internal override void OnInitializeTileLayer(MapRendererBase mapRenderer)
        {
            if (mapRenderer == null)
            {
                throw new ArgumentNullException(nameof(mapRenderer));
            }
            // The list is created by the first texture layer to initialize.
            if (mapRenderer.TextureTileLayers == null)
            {
                mapRenderer.TextureTileLayers = new TextureTileLayerList();
            }
            // The Contains check keeps repeated initialization from adding a duplicate.
            if (!mapRenderer.TextureTileLayers.Contains(this))
            {
                mapRenderer.TextureTileLayers.AddLayer(this);
            }
        }

        protected internal override void OnDestroyTileLayer(MapRendererBase mapRenderer)
        {
            if (mapRenderer == null)
            {
                throw new ArgumentNullException(nameof(mapRenderer));
            }

            mapRenderer.TextureTileLayers.RemoveLayer(this);
        }
    }

    /// <summary>
    /// Serializable so Unity can store the list on the renderer.
    /// </summary>
    [Serializable]
    public class TextureTileLayerList : TileLayerList<TextureTileLayer>
    {
    }
}
