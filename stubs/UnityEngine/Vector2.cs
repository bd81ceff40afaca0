// Stands in for Unity's UnityEngine.Vector2 (a 2D vector of floats); only what the project calls.
namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator *(float d, Vector2 a) => new Vector2(d * a.x, d * a.y);
    }
}
