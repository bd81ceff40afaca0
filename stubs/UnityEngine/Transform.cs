// Stands in for Unity's UnityEngine.Transform: position and scale of a GameObject (no rotation, no hierarchy).
namespace UnityEngine
{
    public class Transform : Component
    {
        public Vector3 position { get; set; }

        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

        public Vector3 lossyScale => localScale;

        public Vector3 right => new Vector3(1f, 0f, 0f);

        public Vector3 up => new Vector3(0f, 1f, 0f);

        public Vector3 forward => new Vector3(0f, 0f, 1f);
    }
}
