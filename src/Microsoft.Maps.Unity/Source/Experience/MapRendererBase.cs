using System;
using System.Collections.Generic;
using Microsoft.Geospatial;
using UnityEngine;

namespace Microsoft.Maps.Unity
{
    /// <summary>
    /// The map component. It holds the map's view (center and zoom level) and its tile layers, and loads the tiles of the
    /// view through the map session on the same GameObject.
    /// </summary>
    public class MapRendererBase : MonoBehaviour
    {
        private LatLon center;
        private float zoomLevel = 3f;
        private MapShape mapShape = MapShape.Plane;
        private MapTerrainType mapTerrainType = MapTerrainType.Default;
        private bool hasViewChanged = true;
        private readonly List<TileId> visibleTileIds = new List<TileId>();
        private TileLayerLoader tileLayerLoader;
        private TileLayerLoader2 tileLayerLoader2;
        private bool haveLabelTilesChanged;

        internal ModelTileLayerList bfg = new ModelTileLayerList();

        /// <summary>
        /// Raised in Update after the center, zoom level, shape or terrain type changed.
        /// </summary>
        public event EventHandler MapPropertiesChanged;

        /// <summary>
        /// The location at the center of the map.
        /// </summary>
        public LatLon Center { get => center; set { center = value; hasViewChanged = true; } }

        /// <summary>
        /// The zoom level: the map is two tiles of the level <see cref="TileLod"/> wide.
        /// </summary>
        public float ZoomLevel { get => zoomLevel; set { zoomLevel = value; hasViewChanged = true; } }

        public MapShape MapShape { get => mapShape; set { mapShape = value; hasViewChanged = true; } }

        public MapTerrainType MapTerrainType { get => mapTerrainType; set { mapTerrainType = value; hasViewChanged = true; } }

        /// <summary>
        /// The level of detail of the tiles the map shows.
        /// </summary>
        public TileLevelOfDetail TileLod => new TileLevelOfDetail(Math.Max(1, Math.Min(23, (int)zoomLevel)));

        /// <summary>
        /// The area the map shows.
        /// </summary>
        public MercatorBoundingBox MercatorBoundingBox { get; private set; }

        /// <summary>
        /// The circle inside <see cref="MercatorBoundingBox"/>: the area of a map whose shape is not a plane.
        /// </summary>
        public MercatorBoundingCircle MercatorBoundingCircle { get; private set; }

        public TextureTileLayerList TextureTileLayers { get; set; } = new TextureTileLayerList();

        public ElevationTileLayerList ElevationTileLayers { get; set; } = new ElevationTileLayerList();

        /// <summary>
        /// The tiles of the view, as of the last Update.
        /// </summary>
        internal IReadOnlyList<TileId> VisibleTileIds => visibleTileIds;

        internal TileLayerLoader TileLayerLoader => tileLayerLoader;

        private void Awake()
        {
            var mapSession = GetComponent<MapSession>();
            var keyValidator = new DeveloperKeyValidator(mapSession, gameObject);
            var sessionInitializer = new SessionInitializer(mapSession?.DeveloperKey, keyValidator, null);
            tileLayerLoader = new TileLayerLoader(sessionInitializer, keyValidator, new TileSelector());

            // The features of the labels, for the label layer (a component the user may add beside the map).
            tileLayerLoader2 = new TileLayerLoader2(sessionInitializer, SystemLanguage.English);
            tileLayerLoader2.Loaded += (sender, tileKey) => { haveLabelTilesChanged = true; GetComponent<MapLabelLayer>()?.OnTileAdded(sender, tileKey); };
            tileLayerLoader2.Unloaded += (sender, tileKey) => { haveLabelTilesChanged = true; GetComponent<MapLabelLayer>()?.OnTileRemoved(sender, tileKey); };

            // The built-in 3D models: the layer is internal, so the map adds it.
            if (GetComponent<ModelTileLayer>() == null)
            {
                gameObject.AddComponent<DefaultModelTileLayer>();
            }
        }

        private void Update()
        {
            bool viewChanged = hasViewChanged;
            if (viewChanged)
            {
                hasViewChanged = false;
                double halfSize = 1.0 / (1 << TileLod.Value);
                MercatorCoordinate mercatorCenter = center.ToMercatorCoordinate();
                double edgeY = LatLon.Wgs84LatitudeToMercator(MercatorCoordinate.MaximumLatitudeInRadians);
                MercatorBoundingBox = new MercatorBoundingBox(
                    new MercatorCoordinate(mercatorCenter.X - halfSize, Math.Max(-edgeY, mercatorCenter.Y - halfSize)),
                    new MercatorCoordinate(mercatorCenter.X + halfSize, Math.Min(edgeY, mercatorCenter.Y + halfSize)));
                MercatorBoundingCircle = new MercatorBoundingCircle(mercatorCenter, halfSize);
            }

            tileLayerLoader.Refresh(
                visibleTileIds,
                MercatorBoundingBox,
                mapShape == MapShape.Plane ? (MercatorBoundingCircle?)null : MercatorBoundingCircle,
                TileLod,
                true,
                mapTerrainType,
                TextureTileLayers,
                ElevationTileLayers,
                bfg,
                0);
            tileLayerLoader.Drain();

            MapLabelLayer mapLabelLayer = GetComponent<MapLabelLayer>();
            if (mapLabelLayer != null && mapLabelLayer.enabled)
            {
                tileLayerLoader2.UpdateTiles(visibleTileIds, MercatorBoundingBox);
                mapLabelLayer.AddLabels(tileLayerLoader2.FeatureMap, mapLabelLayer.GetLabelRoot());
            }

            if (viewChanged)
            {
                MapPropertiesChanged?.Invoke(this, EventArgs.Empty);
            }
            else if (haveLabelTilesChanged && mapLabelLayer != null && mapLabelLayer.enabled)
            {
                // New labels are shown or hidden as the view would show them.
                mapLabelLayer.UpdateLabelVisibility(this, EventArgs.Empty);
            }
            haveLabelTilesChanged = false;
        }

        /// <summary>
        /// Places the pinnables in the map's local space, where the map's area spans -0.5 to 0.5 along x (east) and z (north),
        /// on the ground (y = 0: the map has no terrain heights).
        /// </summary>
        internal void TrackAndPositionPinnables(IReadOnlyList<IPinnable> pinnables)
        {
            MercatorBoundingBox box = MercatorBoundingBox;
            foreach (IPinnable pinnable in pinnables)
            {
                MercatorCoordinate position = pinnable.MercatorCoordinate;
                pinnable.PositionInMapLocalSpace = new Vector3(
                    (float)((position.X - box.Center.X) / box.Width), 0f, (float)((position.Y - box.Center.Y) / box.Height));
                pinnable.HasBeenFullyPositioned = true;
            }
        }

        /// <summary>
        /// The pinnable is no longer placed by the map.
        /// </summary>
        internal void UntrackPinnable(IPinnable pinnable)
        {
            pinnable.HasBeenFullyPositioned = false;
        }

        private void OnDestroy()
        {
            tileLayerLoader?.Dispose();
            tileLayerLoader = null;
            tileLayerLoader2?.Dispose();
            tileLayerLoader2 = null;
        }
    }
}
