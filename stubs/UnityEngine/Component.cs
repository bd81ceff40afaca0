// Stands in for Unity's UnityEngine.Component: something attached to a GameObject.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>The components of type T on this GameObject and, depth first, on all its children.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>(gameObject.GetComponents<T>());
            foreach (Transform child in transform.children)
            {
                found.AddRange(child.GetComponentsInChildren<T>());
            }
            return found.ToArray();
        }

        internal override void OnDestroyed() => gameObject?.RemoveComponent(this);
    }
}
