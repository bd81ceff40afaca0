using Microsoft.Geospatial;
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Microsoft.Maps.Unity
{
    /// <summary>
    /// A layer that supplies elevation ranges and model data per tile. It joins the renderer's bfg
    /// list when initialized.
    /// </summary>
    internal abstract class ModelTileLayer : TileLayer
    {
        /// <summary>
        /// Gets the elevation range for a tile.
        /// </summary>
        /// <param name="tileId">The TileId for which to get the elevation range.</param>
        /// <param name="cancellationToken">Token to notify operation should be canceled.</param>
        public abstract Task<ElevationRange2?> GetElevationRange(TileId tileId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the model data for a tile.
        /// </summary>
        /// <param name="tileId">The TileId for which to get the model data.</param>
        /// <param name="cancellationToken">Token to notify operation should be canceled.</param>
        public abstract Task<TileModelData> GetModelData(TileId tileId, CancellationToken cancellationToken = default);

        /// <inheritdoc />
        protected internal override void OnInitializeTileLayer(MapRendererBase mapRenderer)
        {
            if (mapRenderer == null)
            {
                throw new ArgumentNullException(nameof(mapRenderer));
            }
            // The list is created on the first layer's initialization.
            if (mapRenderer.bfg == null)
            {
                mapRenderer.bfg = new ModelTileLayerList();
            }
            // The Contains check keeps repeated initialization from adding this layer twice.
            if (!mapRenderer.bfg.Contains(this))
            {
                mapRenderer.bfg.AddLayer(this);
            }

            // Don't show in hierarchy or Inspector.
            this.hideFlags = HideFlags.HideAndDontSave | HideFlags.HideInInspector;
        }

        /// <inheritdoc />
        protected internal override void OnDestroyTileLayer(MapRendererBase mapRenderer)
        {
            if (mapRenderer == null)
            {
                throw new ArgumentNullException(nameof(mapRenderer));
            }

            // Removes this layer from the list it joined in OnInitializeTileLayer.
            mapRenderer.bfg.RemoveLayer(this);
        }
    }
}
