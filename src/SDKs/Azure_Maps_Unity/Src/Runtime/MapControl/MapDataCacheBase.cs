using System;
using UnityEngine;

namespace Microsoft.Maps.Unity
{
    /// <summary>
    /// Base implementation for map data cache components.
    /// </summary>
    public abstract class MapDataCacheBase : MonoBehaviour
    {
        /// <summary>
        /// A non-null value means the cache size has already been applied. Refresh clears it to
        /// force the size to be applied again.
        /// </summary>
        private object uniqueObject;

        /// <summary>
        /// Computes the size of the cache in bytes.
        /// </summary>
        /// <returns>The calculated size.</returns>
        protected abstract long ComputeCacheSizeInBytes();

        /// <summary>
        /// Forces the cache size to be recomputed.
        /// </summary>
        protected void Refresh()
        {
            // Cleared first, so the check below recomputes the size instead of returning early.
            uniqueObject = null;
            CheckQueryCacheConfigurationAsNeeded();
        }

        private void Awake()
        {
            CheckQueryCacheConfigurationAsNeeded();
        }

        private void OnEnable()
        {
            // Awake and OnEnable both call the check. The null test makes the second call do
            // nothing until Refresh clears the marker.
            CheckQueryCacheConfigurationAsNeeded();
        }

        private void CheckQueryCacheConfigurationAsNeeded()
        {
            if (uniqueObject == null)
            {
                uniqueObject = new object();

                // The result includes this component, so a count above one means another cache
                // component exists.
                if (FindObjectsOfType<MapDataCacheBase>().Length > 1)
                {
                    Debug.LogWarning("Multiple MapDataCache components already exist in the scene. The cache is global. Only one component should be used for modifying cache size.", gameObject);
                }

                CacheManager.ConfigureQueryCacheSize(ComputeCacheSizeInBytes());
            }
        }
    }

    /// <summary>
    /// Subclass of UnityEvent that takes a SystemLanguage parameter.
    /// </summary>
    [Serializable]
    public class LanguageChangedEvent : UnityEngine.Events.UnityEvent<SystemLanguage> { }
}
