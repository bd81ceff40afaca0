/*
 * Searches an ordered list of cached elevation sources and returns the first source's data for a
 * tile, or else the first ancestor data that any source holds.
 */
using Microsoft.Geospatial;
using Microsoft.Maps.Unity;

internal class ElevationSourceList : TileSourceList<CachedElevationSource, ModelTileLayer>
{
    public bool TryFindElevation(TileId tileId, out TileRenderData data, out bool hasDataNotLoaded)
    {
        hasDataNotLoaded = false;
        foreach (var elevData in this)
        {
            if (elevData == null)
            {
                continue;
            }

            // hasData is true when this source marks the tile as missing. Such a source is
            // skipped, and the flag records it in hasDataNotLoaded.
            var hasData = elevData.IsTileMissing(tileId);
            if (!hasData && elevData.TryGetTile(tileId, out data))
            {
                // A hit clears the flag, so callers see it only when no source returned data.
                hasDataNotLoaded = false;
                return true;
            }
            else
            {
                hasDataNotLoaded |= hasData;
            }
        }

        data = null;
        return false;
    }
    public bool TryFindInAncestors(TileId tileId, out TileRenderData data)
    {
        foreach (var elevData in this)
        {
            if (elevData == null)
            {
                continue;
            }

            if (elevData.TryGetAncestor(tileId, out data, out _))
            {
                return true;
            }
        }
        data = null;
        return false;
    }
}
