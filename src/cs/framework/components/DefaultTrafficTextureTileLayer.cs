using System.Threading;
using System.Threading.Tasks;
using Microsoft.Geospatial;

namespace Microsoft.Maps.Unity
{
    /// <summary>
    /// The built-in traffic overlay: its tiles come from the map service.
    /// </summary>
    public class DefaultTrafficTextureTileLayer : TextureTileLayer
    {
        /// <summary>
        /// Not called: the map's loader downloads this layer's tiles itself.
        /// </summary>
        public override Task<TextureTile?> GetTexture(TileId tileId, CancellationToken cancellationToken = default) => TextureTile.FromNull();
    }
}
