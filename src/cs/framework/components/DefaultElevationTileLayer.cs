using System.Threading;
using System.Threading.Tasks;
using Microsoft.Geospatial;

namespace Microsoft.Maps.Unity
{
    /// <summary>
    /// The built-in elevation layer: its tiles come from the map service.
    /// </summary>
    public class DefaultElevationTileLayer : ElevationTileLayer
    {
        /// <summary>
        /// Not called: the map's loader asks the service itself.
        /// </summary>
        public override Task<bool> HasElevationTile(TileId tileId, CancellationToken cancellationToken = default) => Task.FromResult(false);

        /// <summary>
        /// Not called: the map's loader downloads this layer's tiles itself.
        /// </summary>
        public override Task<ElevationTile> GetElevationTileData(TileId tileId, CancellationToken cancellationToken = default) => ElevationTile.FromNull();
    }
}
