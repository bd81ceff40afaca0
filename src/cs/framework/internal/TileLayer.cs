using UnityEngine;

namespace Microsoft.Maps.Unity
{
    /// <summary>
    /// Base class of the map's tile layers. A layer registers itself with the <see cref="MapRendererBase"/> on its
    /// GameObject when Unity wakes it, and unregisters when Unity destroys it.
    /// </summary>
    public abstract class TileLayer : MonoBehaviour
    {
        private bool resetRequired;

        /// <summary>
        /// Registers the tile layer to a map renderer. Not intended for use by external classes.
        /// </summary>
        protected internal abstract void OnInitializeTileLayer(MapRendererBase mapRenderer);

        /// <summary>
        /// Unregisters the tile layer from a map renderer. Not intended for use by external classes.
        /// </summary>
        protected internal abstract void OnDestroyTileLayer(MapRendererBase mapRenderer);

        /// <summary>
        /// Marks the layer's settings as changed: its loader is replaced at the next refresh.
        /// </summary>
        protected void RequestReset()
        {
            resetRequired = true;
        }

        internal bool HasPendingChanges()
        {
            return resetRequired;
        }

        /// <summary>
        /// Whether the layer's loader must be replaced; the request is taken (cleared) by the call.
        /// </summary>
        internal bool IsResetRequired()
        {
            bool result = resetRequired;
            resetRequired = false;
            return result;
        }

        protected virtual void Awake()
        {
            OnInitializeTileLayer(GetComponent<MapRendererBase>());
        }

        protected virtual void OnDestroy()
        {
            OnDestroyTileLayer(GetComponent<MapRendererBase>());
        }
    }
}
