using System.Collections.Generic;
using Microsoft.Geospatial;

internal static class TileIdListExtensions
{
    /// <summary>Removes the item by moving the last item into its place (the order is not kept).</summary>
    public static void RemoveAtFast(this List<TileId> list, int index)
    {
        int last = list.Count - 1;
        list[index] = list[last];
        list.RemoveAt(last);
    }

    /// <summary>Removes repeated tile ids, keeping the first of each.</summary>
    public static void RemoveDuplicateTileIds(this List<TileId> list)
    {
        var seen = new HashSet<TileId>();
        list.RemoveAll(tileId => !seen.Add(tileId));
    }
}
