namespace Microsoft.Maps.Unity
{
    /// <summary>
    /// The kind of imagery of the default texture layer.
    /// </summary>
    public enum MapImageryType
    {
        Aerial,
        Symbolic
    }
}
