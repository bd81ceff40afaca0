namespace Microsoft.Maps.Unity
{
    /// <summary>
    /// Whether the map shows elevation and 3D models (Default) or lies flat (Flat: neither is loaded).
    /// </summary>
    public enum MapTerrainType
    {
        Default,
        Flat
    }
}
