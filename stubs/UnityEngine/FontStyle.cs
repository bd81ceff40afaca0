// Stands in for Unity's UnityEngine.FontStyle: the style of a font.
namespace UnityEngine
{
    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }
}
