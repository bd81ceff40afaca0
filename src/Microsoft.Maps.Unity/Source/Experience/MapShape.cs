namespace Microsoft.Maps.Unity
{
    /// <summary>
    /// The shape of the map's area: a rectangle, or a disc (tiles outside the circle are not loaded).
    /// </summary>
    public enum MapShape
    {
        Plane,
        Cylinder
    }
}
