namespace Microsoft.Maps.Unity
{
    using Microsoft.Geospatial;
    using UnityEngine;

    /// <summary>
    /// A label on the map. The <see cref="MapLabelLayer"/> instantiates the prefab for each feature of the visible tiles,
    /// shows it while its tile's level is the one the map lays out, and scales it with the zoom level.
    /// </summary>
    public class MapLabel : MonoBehaviour
    {
        [SerializeField]
        private bool _isLayerSynchronized = true;

        [SerializeField]
        private AnimationCurve _scaleCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(20f, 1f));

        private PinnableMapLabel pinnableCache;

        /// <summary>
        /// The level of the tile whose feature this label shows.
        /// </summary>
        internal short TileLevel { get; set; }

        internal PinnableMapLabel PinnableCache => pinnableCache ?? (pinnableCache = new PinnableMapLabel(this));

        /// <summary>
        /// Gets or sets whether the label and its children take the map's layer.
        /// </summary>
        public bool IsLayerSynchronized
        {
            get => _isLayerSynchronized;
            set => _isLayerSynchronized = value;
        }

        /// <summary>
        /// Gets or sets the curve giving the label's scale for the map's zoom level.
        /// </summary>
        public AnimationCurve ScaleCurve
        {
            get => _scaleCurve;
            set => _scaleCurve = value;
        }

        /// <summary>
        /// Whether the label belongs to the tile level the map lays out at the given level of detail.
        /// </summary>
        internal bool IsActiveForTileLayoutLevel(TileLevelOfDetail levelOfDetail)
        {
            return MapConstants.ZoomLevelMap[levelOfDetail].GetLevelOfDetail() == TileLevel;
        }

        /// <summary>
        /// The scale of the label at the zoom level, given the scale read from <see cref="ScaleCurve"/>: that scale, as the
        /// map's local space keeps its size at every zoom level.
        /// </summary>
        internal float GetZoomDependentScale(float scale, float zoomLevel)
        {
            return scale;
        }
    }
}
