namespace Microsoft.Maps.Unity
{
    /// <summary>
    /// The weight of a label's font.
    /// </summary>
    public enum FontWeight
    {
        Normal,
        Bold
    }
}
