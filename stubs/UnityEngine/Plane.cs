// Stands in for Unity's UnityEngine.Plane: a plane through a point with a unit normal.
namespace UnityEngine
{
    public struct Plane
    {
        public Vector3 normal { get; set; }

        public float distance { get; set; }

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal.normalized;
            distance = -Vector3.Dot(normal, inPoint);
        }
    }
}
