namespace Microsoft.Maps.Unity
{
    /// <summary>
    /// The style of the symbolic imagery of the default texture layer.
    /// </summary>
    public enum MapImageryStyle
    {
        Default,
        CanvasLight,
        CanvasDark,
        CanvasGray,
        Light,
        Dark,
        HighContrastLight,
        HighContrastDark,
        Vibrant
    }
}
