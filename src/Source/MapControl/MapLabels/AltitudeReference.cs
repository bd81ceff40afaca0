namespace Microsoft.Maps.Unity
{
    /// <summary>
    /// What the altitude of a pinned object is measured from.
    /// </summary>
    public enum AltitudeReference
    {
        /// <summary>
        /// The altitude is relative to the map's terrain.
        /// </summary>
        Terrain
    }
}
