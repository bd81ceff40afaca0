// Stands in for Unity's UnityEngine.Plane: a plane through a point; only its unit normal is kept (all the project reads).
namespace UnityEngine
{
    public struct Plane
    {
        public Vector3 normal { get; set; }

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal.normalized;
        }
    }
}
