using Microsoft.Geospatial;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Maps.Unity
{
    /// <summary>
    /// A tile layer used to load elevation data into the map draping system. 
    /// </summary>
    public abstract class ElevationTileLayer : TileLayer
    {
        /// <summary>
        /// Asynchronously returns a value that indicates whether the specified tile is available
        /// from this layer.
        /// </summary>
        /// <param name="tileId">
        /// 64-bit tile id encoded using the standard Bing Maps tile path system.
        /// </param>
        /// <param name="cancellationToken">
        /// An optional <see cref="CancellationToken"/> that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// An asynchronous <see cref="Task"/> returning <see cref="bool"/>.
        /// </returns>
        public abstract Task<bool> HasElevationTile(TileId tileId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Asynchronously fetches the specified elevation tile from storage as an Elevation object.
        /// </summary>
        /// <param name="tileId">
        /// 64-bit tile id encoded using the standard Bing Maps tile path system.
        /// </param>
        /// <param name="cancellationToken">
        /// An optional <see cref="CancellationToken"/> that can be used to cancel the operation.
        /// </param>
        /// <returns>
        /// An asynchronous <see cref="Task"/> returning <see cref="ElevationTile"/> containing elevation data.
        /// </returns>
        public abstract Task<ElevationTile> GetElevationTileData(TileId tileId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Registers the tile layer to a map renderer. Not intended for use by external classes.
        /// </summary>
        /// <param name="mapRenderer"></param>
        protected internal override void OnInitializeTileLayer(MapRendererBase mapRenderer)
        {
            // A null renderer throws instead of leaving the layer unregistered without notice.
            if(mapRenderer==null)
            {
                throw new ArgumentNullException(nameof(mapRenderer));
            }

            // The layer list is created on first registration, so a renderer with no elevation
            // layers yet can still accept one.
            if(mapRenderer.ElevationTileLayers==null)
            {
                mapRenderer.ElevationTileLayers = new ElevationTileLayerList();
            }

            // The Contains check keeps a layer from being added twice when initialization runs
            // more than once for the same renderer.
            if(!mapRenderer.ElevationTileLayers.Contains(this))
            {
                mapRenderer.ElevationTileLayers.AddLayer(this);
            }
        }

        /// <summary>
        /// Unregisters the tile layer from a map renderer. Not intended for use by external classes.
        /// </summary>
        /// <param name="mapRenderer"></param>
        protected internal override void OnDestroyTileLayer(MapRendererBase mapRenderer)
        {
            if (mapRenderer == null)
            {
                throw new ArgumentNullException(nameof(mapRenderer));
            }

            // Removal uses the list created during initialization.
            mapRenderer.ElevationTileLayers.RemoveLayer(this);
        }
    }

    /// <summary>
    /// Represents a list of <see cref="ElevationTileLayer"/> instances.
    /// </summary>
    [Serializable]
    public class ElevationTileLayerList : TileLayerList<ElevationTileLayer>
    {
    }
}
