// Stands in for Unity's UnityEngine.Component: something attached to a GameObject.
namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal override void OnDestroyed() => gameObject?.RemoveComponent(this);
    }
}
