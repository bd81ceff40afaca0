// Stands in for Unity's UnityEngine.Mathf: only the members the project calls.
namespace UnityEngine
{
    public static class Mathf
    {
        public static float Clamp01(float value)
        {
            if (value < 0f)
            {
                return 0f;
            }
            if (value > 1f)
            {
                return 1f;
            }
            return value;
        }
    }
}
