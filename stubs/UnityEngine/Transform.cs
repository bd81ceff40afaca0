// Stands in for Unity's UnityEngine.Transform: position and scale of a GameObject and its place in the hierarchy
// (parent and children; no rotation, and position does not follow the parent).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 position { get; set; }

        public Vector3 localPosition { get; set; }

        public Transform parent { get; private set; }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }

        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

        public Vector3 lossyScale => localScale;

        public Vector3 right => new Vector3(1f, 0f, 0f);

        public Vector3 up => new Vector3(0f, 1f, 0f);

        public Vector3 forward => new Vector3(0f, 0f, 1f);
    }
}
