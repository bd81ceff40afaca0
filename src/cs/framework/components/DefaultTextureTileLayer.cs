using System.Threading;
using System.Threading.Tasks;
using Microsoft.Geospatial;
using UnityEngine;

namespace Microsoft.Maps.Unity
{
    /// <summary>
    /// The built-in imagery layer: its tiles come from the map service.
    /// </summary>
    public class DefaultTextureTileLayer : TextureTileLayer
    {
        private SystemLanguage language = SystemLanguage.English;
        private bool areLabelsEnabled = true;
        private bool areRoadsEnabled = true;
        private bool isHillShadingEnabled;
        private MapImageryType imageryType = MapImageryType.Aerial;
        private MapImageryStyle imageryStyle = MapImageryStyle.Default;

        public SystemLanguage Language { get => language; set { language = value; RequestReset(); } }

        public bool AreLabelsEnabled { get => areLabelsEnabled; set { areLabelsEnabled = value; RequestReset(); } }

        public bool AreRoadsEnabled { get => areRoadsEnabled; set { areRoadsEnabled = value; RequestReset(); } }

        public bool IsHillShadingEnabled { get => isHillShadingEnabled; set { isHillShadingEnabled = value; RequestReset(); } }

        public MapImageryType ImageryType { get => imageryType; set { imageryType = value; RequestReset(); } }

        public MapImageryStyle ImageryStyle { get => imageryStyle; set { imageryStyle = value; RequestReset(); } }

        /// <summary>
        /// Not called: the map's loader downloads this layer's tiles itself.
        /// </summary>
        public override Task<TextureTile?> GetTexture(TileId tileId, CancellationToken cancellationToken = default) => TextureTile.FromNull();
    }
}
