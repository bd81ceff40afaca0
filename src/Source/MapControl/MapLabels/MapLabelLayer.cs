#pragma warning disable IDE0017 // Simplify object initialization
namespace Microsoft.Maps.Unity
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Geospatial;
    using UnityEngine;

    /// <summary>
    /// Class for maintaining labels on the map. Labels are shown or hidden based on the map's
    /// current view and level of detail, and are scaled based on the zoom level.
    /// </summary>
    [DisallowMultipleComponent]
    [HelpURLAttribute("https://docs.example/wiki/Adding-labels-to-the-map")]
    public class MapLabelLayer : MonoBehaviour
    {
        [SerializeField]
        private MapLabel _mapLabelPrefab = null;
        /// <summary>
        /// Holds every label added from any tile. Each visibility pass walks the whole collection.
        /// </summary>
        private readonly LabelCollection manager = new LabelCollection();
        private GameObject mapLabelLayer;
        /// <summary>
        /// Makes sure the missing-prefab warning is logged once for each stretch of time the prefab
        /// is unset.
        /// </summary>
        private bool providedWarningOnNullPrefab;
        private MapRendererBase mapRendererBase;

        /// <summary>
        /// Gets or sets the map label prefab that will be instantiated when labels 
        /// are added to the map.
        /// </summary>
        public MapLabel MapLabelPrefab
        {
            get
            {
                return _mapLabelPrefab;
            }
            set
            {
                _mapLabelPrefab = value;
            }
        }

        internal GameObject GetLabelRoot()
        {
            return mapLabelLayer;
        }

        private void SetLabelRoot(GameObject value)
        {
            mapLabelLayer = value;
        }

        /// <summary>
        /// Caches the component after the first successful lookup. While none exists, every access
        /// logs an error and returns null.
        /// </summary>
        private MapRendererBase _MapRendererBase
        {
            get
            {
                // Get components if null
                if (mapRendererBase == null)
                {
                    mapRendererBase = GetComponent<MapRendererBase>();
                    if (mapRendererBase == null)
                    {
                        Debug.LogError($"Unable to find MapRendererBase component on '{gameObject.name}'.");
                        return null;
                    }
                }
                return mapRendererBase;
            }
        }

        private void OnEnable()
        {
            // Removing before adding keeps exactly one subscription, even if OnEnable runs again
            // without a matching OnDisable.
            _MapRendererBase.MapPropertiesChanged -= UpdateLabelVisibility;
            _MapRendererBase.MapPropertiesChanged += UpdateLabelVisibility;

            // Construct the label layer if it does not exist yet.
            EnsureMapLabelLayer();

            if (GetLabelRoot() != null)
            {
                GetLabelRoot().gameObject.SetActive(true);
            }
        }

        private void Start()
        {
            // Construct the label layer if it does not exist yet.
            EnsureMapLabelLayer();

            if (GetLabelRoot() != null)
            {
                GetLabelRoot().gameObject.SetActive(true);
            }
        }

        private void OnDisable()
        {
            _MapRendererBase.MapPropertiesChanged -= UpdateLabelVisibility;

            if (GetLabelRoot() != null)
            {
                GetLabelRoot().gameObject.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            // Clearing the reference afterwards means later checks of the label root see no
            // container.
            Destroy(GetLabelRoot());
            SetLabelRoot(null);
        }

        internal void ClearLabels()
        {
            manager.Clear();
        }

        internal void AddLabels(ChunkMap<TileKey, List<MapFeature>> featuresByTile, GameObject tileContainer)
        {
            // Without a prefab, the tile's labels are dropped rather than queued for later.
            if (_mapLabelPrefab == null)
            {
                if (!providedWarningOnNullPrefab)
                {
                    providedWarningOnNullPrefab = true;
                    // This only triggers once.
                    Debug.LogWarning("A MapLabel prefab has not been set on the MapLabelLayer.", gameObject);
                }
                return;
            }

            // Resetting the flag means that if the prefab is cleared again, a fresh warning is
            // logged.
            providedWarningOnNullPrefab = false;
            manager.AddLabelsFromTile(featuresByTile, tileContainer, _mapLabelPrefab);
        }

        internal void UpdateLabelVisibility(object sender, EventArgs e)
        {
            var mapRendererBase = _MapRendererBase;

            TileLevelOfDetail lod = mapRendererBase.TileLod;
            // Collects the pinnables of labels that pass both the level-of-detail test and the
            // view test.
            var labels = new List<PinnableMapLabel>();
            // A flat map tests against the Mercator bounding box. Every other shape tests against
            // the bounding circle.
            if (mapRendererBase.MapShape == MapShape.Plane)
            {
                MercatorBoundingBox mbbox = mapRendererBase.MercatorBoundingBox;
                foreach (MapLabel label in manager)
                {
                    if (label.IsActiveForTileLayoutLevel(lod) &&
                        mbbox.Intersects(label.PinnableCache.MercatorCoordinate))
                    {
                        // A label that passes is only unhidden in the hierarchy here. It stays
                        // inactive until the positioning step below.
                        label.gameObject.hideFlags &= ~HideFlags.HideInHierarchy;
                        labels.Add(label.PinnableCache);
                        continue;
                    }

                    // A label that fails is hidden, deactivated and untracked, so the renderer
                    // stops positioning it.
                    label.gameObject.hideFlags |= HideFlags.HideInHierarchy;
                    label.gameObject.SetActive(false);
                    mapRendererBase.UntrackPinnable(label.PinnableCache);
                }
            }
            else
            {
                MercatorBoundingCircle mbcircle = mapRendererBase.MercatorBoundingCircle;
                foreach (MapLabel label in manager)
                {
                    if (label.IsActiveForTileLayoutLevel(lod) &&
                        mbcircle.Intersects(label.PinnableCache.MercatorCoordinate))
                    {
                        label.gameObject.hideFlags &= ~HideFlags.HideInHierarchy;
                        labels.Add(label.PinnableCache);
                        continue;
                    }

                    label.gameObject.hideFlags |= HideFlags.HideInHierarchy;
                    label.gameObject.SetActive(false);
                    mapRendererBase.UntrackPinnable(label.PinnableCache);
                }
            }

            // Order matters. ScaleLabels skips inactive labels, so it must run after the loop that
            // activates positioned labels.
            SyncLayers(labels, mapRendererBase);
            mapRendererBase.TrackAndPositionPinnables(labels);

            foreach (PinnableMapLabel pin in labels)
            {
                // Labels without a final position stay inactive, so they never show at a stale
                // location.
                if (pin.HasBeenFullyPositioned)
                {
                    pin.GetLabelObject().SetActive(true);
                    pin.GetLabelTransform().localPosition = pin.PositionInMapLocalSpace;
                }
                else
                {
                    pin.GetLabelObject().SetActive(false);
                }
            }

            ScaleLabels(labels, mapRendererBase);
        }

        internal void OnTileAdded(object sender, TileKey tileKey)
        {
            // Marks the tile's labels for synchronization by the label collection.
            manager.AddIdToSynchronize(tileKey);
        }

        internal void OnTileRemoved(object sender, TileKey tileKey)
        {
            manager.RemoveIdToSynchronize(tileKey);
        }

        /// <summary>
        /// Used to ensure that the construction of the label layer can be handled
        /// while the component is disabled. This will create a gameobject that will
        /// hold instantiated map labels.
        /// </summary>
        private void EnsureMapLabelLayer()
        {
            if (GetLabelRoot() == null)
            {
                // Construct the container for the labels.
                SetLabelRoot(new GameObject("MapLabelLayer"));
                // Passing false for worldPositionStays keeps the container's local position,
                // rotation and scale unchanged relative to the map.
                GetLabelRoot().transform.SetParent(transform, false);
            }
        }

        /// <summary>
        /// Synchronizes child layers of the map label to the parent layer based
        /// on the map label layer prefab's setting.
        /// </summary>
        /// <param name="labels">The labels within the layer.</param>
        /// <param name="owner">The map the labels are within.</param>
        private static void SyncLayers(IReadOnlyList<PinnableMapLabel> labels, MapRendererBase owner)
        {
            int parentLayer = owner.gameObject.layer;
            foreach (PinnableMapLabel pin in labels)
            {
                MapLabel label = pin.GetMapLabel();
                // Only labels that opt in and are on a different layer are touched.
                // GetComponentsInChildren includes the label's own transform but skips inactive
                // children.
                if (label.IsLayerSynchronized && label.gameObject.layer != parentLayer)
                {
                    label.gameObject.layer = parentLayer;
                    foreach (Transform child in label.GetComponentsInChildren<Transform>())
                    {
                        child.gameObject.layer = parentLayer;
                    }
                }
            }
        }

        /// <summary>
        /// Handles appropriate scaling of the label based on the zoom level and its 
        /// animation curve.
        /// </summary>
        /// <param name="labels">The labels in the map.</param>
        /// <param name="owner">The map the labels are within.</param>
        private static void ScaleLabels(List<PinnableMapLabel> labels, MapRendererBase owner)
        {
            float zoomLevel = owner.ZoomLevel;
            foreach (PinnableMapLabel pin in labels)
            {
                MapLabel label = pin.GetMapLabel();
                if (label.enabled && label.gameObject.activeInHierarchy)
                {
                    // The curve is evaluated at the current zoom and then adjusted by the label.
                    // For example, if the result is 0.5, the local scale becomes (0.5, 0.5, 0.5).
                    float scale = label.ScaleCurve.Evaluate(zoomLevel);
                    scale = label.GetZoomDependentScale(scale, zoomLevel);
                    label.transform.localScale = new Vector3(scale, scale, scale);
                }
            }
        }
    }
}
