using System.Collections.Generic;
using Microsoft.Geospatial;

internal static class MapConstants
{
    /// <summary>
    /// The level of the lat/lon grid whose cells hold the vector features for each map level of detail (0 to 23): the
    /// same level, up to the grid's deepest level 14 (a cell is then as wide as a map tile).
    /// </summary>
    public static readonly Dictionary<TileLevelOfDetail, TileLevelGrid> ZoomLevelMap = BuildZoomLevelMap();

    private static Dictionary<TileLevelOfDetail, TileLevelGrid> BuildZoomLevelMap()
    {
        var map = new Dictionary<TileLevelOfDetail, TileLevelGrid>();
        for (short level = 0; level <= 23; level++)
        {
            map.Add(new TileLevelOfDetail(level), new TileLevelGrid(System.Math.Min(level, (short)14)));
        }
        return map;
    }
}
