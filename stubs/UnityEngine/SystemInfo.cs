// Stands in for Unity's UnityEngine.SystemInfo: the device model and which texture formats it can sample (all of them here).
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceModel => System.Environment.MachineName;

        public static bool SupportsTextureFormat(TextureFormat format) => true;
    }
}
