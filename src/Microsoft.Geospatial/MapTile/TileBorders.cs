using System;

namespace Microsoft.Geospatial
{
    /// <summary>
    /// The borders of a tile a point lies on.
    /// </summary>
    [Flags]
    public enum TileBorders
    {
        None = 0,
        North = 1,
        East = 2,
        South = 4,
        West = 8,
    }

    /// <summary>
    /// The quadrant of a tile within its parent; the value is the last quadkey digit.
    /// </summary>
    public enum TileQuadrant
    {
        Northwest = 0,
        Northeast = 1,
        Southwest = 2,
        Southeast = 3,
    }
}
