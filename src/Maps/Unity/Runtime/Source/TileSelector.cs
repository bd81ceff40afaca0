using System.Collections.Generic;
using Microsoft.Geospatial;

/// <summary>
/// Chooses the tiles that cover a view.
/// </summary>
internal class TileSelector
{
    /// <summary>
    /// The tiles of the level of detail that cover the box and, when a circle is given, touch the circle.
    /// </summary>
    public void SelectTiles(MercatorBoundingBox bounds, MercatorBoundingCircle? boundingCircle, TileLevelOfDetail levelOfDetail, List<TilePosition> tilePositions)
    {
        tilePositions.Clear();
        TileOperations.PopulateCoveredTilePositionsList(bounds, levelOfDetail, tilePositions);
        if (boundingCircle.HasValue)
        {
            MercatorBoundingCircle circle = boundingCircle.Value;
            tilePositions.RemoveAll(position => !circle.Intersects(position.ToMercatorBoundingBox()));
        }
    }

    /// <summary>
    /// The tiles one level coarser that cover the box: shown while the view's own tiles load.
    /// </summary>
    public void SelectFillTiles(MercatorBoundingBox bounds, TileLevelOfDetail levelOfDetail, List<TilePosition> tilePositions)
    {
        tilePositions.Clear();
        if (levelOfDetail.Value > 1)
        {
            TileOperations.PopulateCoveredTilePositionsList(bounds, new TileLevelOfDetail(levelOfDetail.Value - 1), tilePositions);
        }
    }
}
