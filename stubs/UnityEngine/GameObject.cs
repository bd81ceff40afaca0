// Stands in for Unity's UnityEngine.GameObject: a named scene object holding components. Like Unity, AddComponent sends
// Awake then OnEnable, Destroy sends OnDisable then OnDestroy, and SendMessage calls a method by name on every script.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();

        private readonly List<Component> components = new List<Component>();

        public GameObject()
        {
            transform = new Transform { gameObject = this };
            components.Add(transform);
            lock (All)
            {
                All.Add(this);
            }
        }

        public GameObject(string name) : this()
        {
            this.name = name;
        }

        public Transform transform { get; }

        public GameObject gameObject => this;

        public int layer { get; set; }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            Send(component, "Awake");
            if (component is Behaviour behaviour && behaviour.enabled && activeInHierarchy)
            {
                Send(component, "OnEnable");
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components.ToArray())
            {
                if (component is T match)
                {
                    return match;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component component in components.ToArray())
            {
                if (component is T match)
                {
                    found.Add(match);
                }
            }
            return found.ToArray();
        }

        /// <summary>Calls the parameterless method of that name on every enabled script of the object that has one.</summary>
        public void SendMessage(string methodName)
        {
            foreach (Component component in components.ToArray())
            {
                if (component is MonoBehaviour script && script.enabled)
                {
                    Send(component, methodName);
                }
            }
        }

        internal void Send(Component component, string methodName)
        {
            for (System.Type type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(component, null);
                    return;
                }
            }
        }

        internal void RemoveComponent(Component component)
        {
            if (components.Remove(component))
            {
                if (component is Behaviour behaviour && behaviour.enabled && activeInHierarchy)
                {
                    Send(component, "OnDisable");
                }
                Send(component, "OnDestroy");
            }
        }

        /// <summary>A copy of the object, its components (field by field; they get Awake and OnEnable) and its children, under parent.</summary>
        internal GameObject Clone(Transform parent)
        {
            var copy = new GameObject(name + "(Clone)") { layer = layer, hideFlags = hideFlags, activeSelf = activeSelf };
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localScale = transform.localScale;
            copy.transform.SetParent(parent, false);
            foreach (Component component in components)
            {
                if (component != transform)
                {
                    var clone = (Component)component.Copy();
                    clone.gameObject = copy;
                    copy.components.Add(clone);
                }
            }
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.Clone(copy.transform);
            }
            foreach (Component component in copy.components.ToArray())
            {
                if (component != copy.transform)
                {
                    copy.Send(component, "Awake");
                    if (component is Behaviour behaviour && behaviour.enabled && copy.activeInHierarchy)
                    {
                        copy.Send(component, "OnEnable");
                    }
                }
            }
            return copy;
        }

        // Like Unity, every script gets OnDisable, then every script gets OnDestroy; they still find each other meanwhile.
        internal override void OnDestroyed()
        {
            foreach (Transform child in transform.children.ToArray())
            {
                Destroy(child.gameObject);
            }
            transform.SetParent(null, false);
            Component[] all = components.ToArray();
            foreach (Component component in all)
            {
                if (component is Behaviour behaviour && behaviour.enabled && activeInHierarchy)
                {
                    Send(component, "OnDisable");
                }
            }
            foreach (Component component in all)
            {
                Send(component, "OnDestroy");
            }
            components.Clear();
            foreach (Component component in all)
            {
                Destroy(component);
            }
            lock (All)
            {
                All.Remove(this);
            }
        }
    }
}
