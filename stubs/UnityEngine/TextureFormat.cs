// Stands in for Unity's UnityEngine.TextureFormat: pixel formats of a texture (Unity's values; only those the project names).
namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RFloat = 18,
        PVRTC_RGB4 = 32,
        ETC_RGB4 = 34,
        ASTC_4x4 = 48,
        RG16 = 62
    }
}
