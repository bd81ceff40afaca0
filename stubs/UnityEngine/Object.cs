// Stands in for Unity's UnityEngine.Object: the base of everything Unity can reference.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private bool destroyed;

        public string name { get; set; }

        public HideFlags hideFlags { get; set; }

        /// <summary>Destroys the object: a component leaves its GameObject (OnDisable, OnDestroy), a GameObject loses all its components.</summary>
        public static void Destroy(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            obj.destroyed = true;
            obj.OnDestroyed();
        }

        public static void DestroyImmediate(Object obj) => Destroy(obj);

        /// <summary>Copies the GameObject of original (or original itself, a GameObject) under parent; returns the copy of original.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            GameObject copy = source.Clone(parent);
            if (original is GameObject)
            {
                return (T)(Object)copy;
            }
            Component[] sourceComponents = source.GetComponents<Component>();
            return (T)(Object)copy.GetComponents<Component>()[System.Array.IndexOf(sourceComponents, original)];
        }

        internal Object Copy() => (Object)MemberwiseClone();

        /// <summary>The live components of type T on every GameObject.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (GameObject gameObject in GameObject.All)
            {
                found.AddRange(gameObject.GetComponents<T>());
            }
            return found.ToArray();
        }

        internal virtual void OnDestroyed()
        {
        }

        // Like Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = ReferenceEquals(x, null) || x.destroyed;
            bool yNull = ReferenceEquals(y, null) || y.destroyed;
            return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object obj) => obj != null;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && this == null;

        public override int GetHashCode() => base.GetHashCode();
    }
}
