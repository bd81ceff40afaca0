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
                MercatorBoundingBox = new MercatorBoundingBox(
                    new MercatorCoordinate(mercatorCenter.X - halfSize, mercatorCenter.Y - halfSize),
                    new MercatorCoordinate(mercatorCenter.X + halfSize, mercatorCenter.Y + halfSize));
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

            if (viewChanged)
            {
                MapPropertiesChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void OnDestroy()
        {
            tileLayerLoader?.Dispose();
            tileLayerLoader = null;
        }
    }
}
