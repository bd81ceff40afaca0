using System;
using UnityEngine;

namespace Microsoft.Maps.Unity
{
    /// <summary>
    /// The Unity component that holds the developer key of the map session.
    /// </summary>
    public class MapSession : MonoBehaviour
    {
        [SerializeField]
        private string _developerKey;

        public string DeveloperKey
        {
            get => _developerKey;
            set => _developerKey = value;
        }

        /// <summary>
        /// When set, the map services are reached at this address (scheme, host and port) instead of the SDK's own hosts.
        /// </summary>
        public static Uri ServiceAddress { get; set; }
    }
}
