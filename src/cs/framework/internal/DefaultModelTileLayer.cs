using System.Threading;
using System.Threading.Tasks;
using Microsoft.Geospatial;

namespace Microsoft.Maps.Unity
{
    /// <summary>
    /// The built-in 3D model layer: its tiles come from the map service.
    /// </summary>
    internal class DefaultModelTileLayer : ModelTileLayer
    {
        /// <summary>
        /// Not called: the map's loader asks the service itself.
        /// </summary>
        public override Task<ElevationRange2?> GetElevationRange(TileId tileId, CancellationToken cancellationToken = default) => Task.FromResult<ElevationRange2?>(null);

        /// <summary>
        /// Not called: the map's loader downloads this layer's tiles itself.
        /// </summary>
        public override Task<TileModelData> GetModelData(TileId tileId, CancellationToken cancellationToken = default) => Task.FromResult<TileModelData>(null);
    }
}
