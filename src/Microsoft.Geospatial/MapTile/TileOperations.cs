using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Geospatial.VectorMath;

namespace Microsoft.Geospatial
{
    /// <summary>
    /// Provides methods for managing tiles.
    /// </summary>
    public static class TileOperations
    {
        /// <summary>
        /// Given an Mercator bounding box and level of detail, returns the tile ids that cover that area.
        /// </summary>
        /// <param name="boundingBox">The Mercator bounding box.</param>
        /// <param name="levelOfDetail">The level of detail at which to find covered tiles.</param>
        /// <returns>The tile Ids.</returns>
        public static IEnumerable<TileId> GetCoveredTileIds(in MercatorBoundingBox boundingBox, TileLevelOfDetail levelOfDetail)
        {
            return GetCoveredTileIds(boundingBox.ToGeoBoundingBox(), levelOfDetail);
        }

        /// <summary>
        /// Given a geographical bounding box and level of detail, returns the tile ids that cover that area.
        /// </summary>
        /// <param name="boundingBox">The geographical bounding box.</param>
        /// <param name="levelOfDetail">The level of detail at which to find covered tiles.</param>
        /// <returns>The tile Ids.</returns>
        public static IEnumerable<TileId> GetCoveredTileIds(GeoBoundingBox boundingBox, TileLevelOfDetail levelOfDetail)
        {
            return GetCoveredTilePositions(boundingBox, levelOfDetail).Select(p => p.ToTileId());
        }

        /// <summary>
        /// Given a Mercator bounding box and level of detail, returns the tile positions that cover that area.
        /// </summary>
        /// <param name="boundingBox">The Mercator bounding box.</param>
        /// <param name="levelOfDetail">The level of detail at which to find covered tiles.</param>
        /// <returns>The tile positions.</returns>
        public static IEnumerable<TilePosition> GetCoveredTilePositions(in MercatorBoundingBox boundingBox, TileLevelOfDetail levelOfDetail)
        {
            return GetCoveredTilePositions(boundingBox.ToGeoBoundingBox(), levelOfDetail);
        }

        /// <summary>
        /// Given a Mercator bounding box and level of detail, populates a list of tile positions that cover that area.
        /// </summary>
        /// <param name="boundingBox">The Mercator bounding box.</param>
        /// <param name="levelOfDetail">The level of detail at which to find covered tiles.</param>
        /// <param name="tilePositionList">The populated list of tile positions.</param>
        public static void PopulateCoveredTilePositionsList(in MercatorBoundingBox boundingBox, TileLevelOfDetail levelOfDetail, IList<TilePosition> tilePositionList)
        {
            // Checked before any work. Positions are appended to whatever the list already holds;
            // the list is never cleared.
            if (tilePositionList == null)
            {
                throw new ArgumentNullException(nameof(tilePositionList));
            }

            var aoiBoundingBox = boundingBox.ToGeoBoundingBox();
            // Tile rows count down from the north, so the north-west corner gives the smallest row
            // and column and the south-east corner the largest. GetTileCoordinates returns the row
            // before the column.
            TileIds.GetTileCoordinates(
                aoiBoundingBox.TopRight.LatitudeInDegrees,
                aoiBoundingBox.BottomLeft.LongitudeInDegrees,
                levelOfDetail.Value,
                out int minY,
                out int minX);

            TileIds.GetTileCoordinates(
                aoiBoundingBox.BottomLeft.LatitudeInDegrees,
                aoiBoundingBox.TopRight.LongitudeInDegrees,
                levelOfDetail.Value,
                out int maxY,
                out int maxX);

            int dimensionTiles = 1 << levelOfDetail.Value;

            // if the longitude wraps around
            if (aoiBoundingBox.BottomLeft.LongitudeInDegrees > aoiBoundingBox.TopRight.LongitudeInDegrees)
            {
                // if the longitude wraps around, the X values will be wrong since the right x value got snapped to the bottom
                // we need to move it to an index less than the min x so the loops work correctly.
                if (minX == maxX)
                {
                    // When both corners land in the same column of a wrapped box, the box spans
                    // the whole world width. Lowering maxX makes the range exactly one world-width
                    // wide. For example, with 4 columns and minX = maxX = 2, x runs from -2 to 1
                    // and wraps to 2, 3, 0, 1 with no column repeated.
                    maxX--;
                }

                // Crossing the antimeridian leaves minX east of maxX, so minX moves one
                // world-width left and Wrap maps each column back. For example, with 4 columns,
                // minX 3 and maxX 1 give x from -1 to 1, which wraps to columns 3, 0 and 1.
                minX -= dimensionTiles;
            }

            // Output is column-major: every row of one column comes before the next column.
            for (int x = minX; x <= maxX; ++x)
            {
                for (int y = minY; y <= maxY; ++y)
                {
                    int wrappedX = Wrap(x, dimensionTiles);
                    tilePositionList.Add(new TilePosition(levelOfDetail, wrappedX, y));
                }
            }
        }

        /// <summary>
        /// Given a geographical bounding box and level of detail, returns the tile positions that cover that area.
        /// </summary>
        /// <param name="boundingBox">The geographical bounding box.</param>
        /// <param name="levelOfDetail">The level of detail at which to find covered tiles.</param>
        /// <returns>The tile positions.</returns>
        public static IEnumerable<TilePosition> GetCoveredTilePositions(GeoBoundingBox boundingBox, TileLevelOfDetail levelOfDetail)
        {
            // This is an iterator, so nothing runs until the result is enumerated, and each
            // enumeration recomputes the tiles.
            TileIds.GetTileCoordinates(
                boundingBox.TopRight.LatitudeInDegrees,
                boundingBox.BottomLeft.LongitudeInDegrees,
                levelOfDetail.Value,
                out int minY,
                out int minX);

            TileIds.GetTileCoordinates(
                boundingBox.BottomLeft.LatitudeInDegrees,
                boundingBox.TopRight.LongitudeInDegrees,
                levelOfDetail.Value,
                out int maxY,
                out int maxX);

            int dimensionTiles = 1 << levelOfDetail.Value;

            // if the longitude wraps around
            if (boundingBox.BottomLeft.LongitudeInDegrees > boundingBox.TopRight.LongitudeInDegrees)
            {
                // if the longitude wraps around, the X values will be wrong since the right x value got snapped to the bottom
                // we need to move it to an index less than the min x so the loops work correctly.
                if (minX == maxX)
                {
                    // Same antimeridian handling as PopulateCoveredTilePositionsList. With both
                    // corners in one column, the decrement keeps the range at one world-width, so
                    // no column is emitted twice.
                    maxX--;
                }

                minX -= dimensionTiles;
            }

            for (int x = minX; x <= maxX; ++x)
            {
                for (int y = minY; y <= maxY; ++y)
                {
                    int wrappedX = Wrap(x, dimensionTiles);
                    yield return new TilePosition(levelOfDetail, wrappedX, y);
                }
            }
        }

        /// <summary>
        /// Gets the subdomain index (0-3) of the tile.
        /// </summary>
        public static byte GetSubdomain(this TileId tile)
        {
            // The low two bits of the id, the same bits GetQuadrant reads, so the result is 0 to 3
            // for a non-negative id.
            return (byte)(tile.Value % (1L << 2));
        }

        /// <summary>
        /// Calculates the latitude and longitude of the tile center.
        /// </summary>
        /// <param name="tileId">The tile id whose location to calculate.</param>
        /// <returns>The latitude and longitude of the center.</returns>
        public static LatLon CalculateCenter(this TileId tileId)
        {
            TileLevelOfDetail levelOfDetail = tileId.CalculateLevelOfDetail();
            TilePosition tilePosition = tileId.ToTilePosition(levelOfDetail);

            int numTiles = 1 << levelOfDetail.Value;

            // Tile centres map into the mercator square from -0.5 to 0.5. For example, at level 1,
            // tile (1, 0) gives x = 1.5 / 2 - 0.5 = 0.25 and y = -0.25.
            double mercatorX = (tilePosition.X + 0.5) / numTiles - 0.5;
            double mercatorY = (tilePosition.Y + 0.5) / numTiles - 0.5;

            // Tile Y grows southward while mercator y grows northward, hence the negation. In the
            // example above the result is (0.25, 0.25), the centre of the north-east quarter.
            return new MercatorCoordinate(mercatorX, -mercatorY).ToLatLon();
        }

        /// <summary>
        /// Calculates the bounds of the tile id in degrees.
        /// </summary>
        /// <param name="tileId">The tile id whose to calculate bounds.</param>
        /// <param name="westLongitudeInDegrees">Output parameter. The bounds on the west side in degrees.</param>
        /// <param name="eastLongitudeInDegrees">Output parameter. The bounds on the east side in degrees.</param>
        /// <param name="southLatitudeInDegrees">Output parameter. The bounds on the south side in degrees.</param>
        /// <param name="northLatitudeInDegrees">Output parameter. The bounds on the north side in degrees.</param>
        public static void CalculateBounds(
            this TileId tileId,
            out double westLongitudeInDegrees,
            out double eastLongitudeInDegrees,
            out double southLatitudeInDegrees,
            out double northLatitudeInDegrees)
        {
            TileLevelOfDetail levelOfDetail = tileId.CalculateLevelOfDetail();
            TilePosition tilePosition = tileId.ToTilePosition(levelOfDetail);

            // Held as a double so the divisions below are floating-point; int division would
            // truncate every edge to 0.
            double width = 1 << levelOfDetail.Value;

            // Get doubles for mercator bounds.
            double westMercator = tilePosition.X / width - 0.5;
            double eastMercator = (tilePosition.X + 1) / width - 0.5;
            // These edges use the downward-growing tile scale and are negated before conversion.
            // At level 1, row 0 has north -0.5 and south 0, which is mercator 0.5 down to 0.
            double northMercator = tilePosition.Y / width - 0.5;
            double southMercator = (tilePosition.Y + 1) / width - 0.5;

            // Longitude is linear in mercator x; at level 1, column 0 spans -180 to 0 degrees.
            westLongitudeInDegrees = westMercator * 360.0;
            eastLongitudeInDegrees = eastMercator * 360.0;
            southLatitudeInDegrees = MercatorCoordinate.MercatorToWgs84LatitudeInRadians(-southMercator) * (180 / Math.PI);
            northLatitudeInDegrees = MercatorCoordinate.MercatorToWgs84LatitudeInRadians(-northMercator) * (180 / Math.PI);
        }

        /// <summary>
        /// Gets the GeoBoundingBox of the tile.
        /// </summary>
        /// <param name="tileId">The tileId for which to calculate the geo bounds.</param>
        /// <returns>The geo bounds of the tile.</returns>
        public static GeoBoundingBox CalculateGeoBoundingBox(this TileId tileId)
        {
            tileId.CalculateBounds(
                out double westLongitudeInDegrees,
                out double eastLongitudeInDegrees,
                out double southLatitudeInDegrees,
                out double northLatitudeInDegrees);

            // South-west corner first, then north-east, matching the BottomLeft and TopRight
            // values read elsewhere in this class.
            return new GeoBoundingBox(
            new LatLon(southLatitudeInDegrees, westLongitudeInDegrees),
            new LatLon(northLatitudeInDegrees, eastLongitudeInDegrees));
        }

        /// <summary>
        /// Calculates the relative scale offset (as a proportion of the parent tile width) of the child tile relative
        /// to the parent tile.
        /// </summary>
        /// <param name="childTileId">The child tile id.</param>
        /// <param name="parentTile">The parent tile id.</param>
        /// <param name="offsetScaleX">Part 1 of parent-relative-offset-scale. Output parameter.</param>
        /// <param name="offsetScaleY">Part 2 of parent-relative-offset-scale. Output parameter.</param>
        /// <param name="childScale">Part 3 of parent-relative-offset-scale that can be used to derive the size of the
        /// child tile relative to the parent tile.</param>
        public static void GetRelativeOffsetScale(this TileId childTileId, TileId parentTile, out float offsetScaleX, out float offsetScaleY, out float childScale)
        {
            int levelOfDetailDifference = childTileId.CalculateLevelOfDetail().Value
                - parentTile.CalculateLevelOfDetail().Value;

            // Equal levels are rejected too, so a tile is never treated as its own parent.
            if (levelOfDetailDifference <= 0)
            {
                throw new ArgumentException("Parent is not a parent of child", nameof(parentTile));
            }

            // If the child is on a higher level-of-detail, the child can be represented as a sub-rectangle in
            // the parent's texture coordinates:
            childScale = 1f / (1 << levelOfDetailDifference);

            // Example: two levels apart, a south-east child of the parent's north-east child gives
            // childScale 0.25. Then X += 0.25 and Y += 0.25, then X += 0.5, ending at offset
            // (0.75, 0.25) with Y measured from the parent's north edge.
            offsetScaleX = 0;
            offsetScaleY = 0;

            TileId currentTileId = childTileId;
            float currentTileScale = childScale;

            // The walk stops only on reaching parentTile, so parentTile must be an ancestor of the
            // child; the check above enforces only the level order. Each step up doubles the
            // tile's share of the parent, and east and south quadrants add that share to X and Y
            // respectively.
            while (currentTileId != parentTile)
            {
                switch (currentTileId.GetQuadrant())
                {
                    case TileQuadrant.Northwest: break;
                    case TileQuadrant.Northeast: offsetScaleX += currentTileScale; break;
                    case TileQuadrant.Southwest: offsetScaleY += currentTileScale; break;
                    case TileQuadrant.Southeast: offsetScaleX += currentTileScale; offsetScaleY += currentTileScale; break;
                }

                currentTileScale *= 2.0f;
                currentTileId = currentTileId.GetParent();
            }
        }

        /// <summary>
        /// Converts a TilePosition to a GeoBoundingBox
        /// </summary>
        /// <param name="tilePosition">The tilePosition to convert.</param>
        /// <returns>The GeoBoundingBox</returns>
        public static GeoBoundingBox ToGeoBoundingBox(this TilePosition tilePosition)
        {
            return tilePosition.ToMercatorBoundingBox().ToGeoBoundingBox();
        }

        /// <summary>
        /// Gets the bounding box of the tile in Mercator coordinates.
        /// </summary>
        /// <param name="tileId">The tile id to calculate the box.</param>
        /// <returns>The bounding box.</returns>
        public static MercatorBoundingBox ToMercatorBoundingBox(this TileId tileId)
        {
            return tileId.ToTilePosition().ToMercatorBoundingBox();
        }

        /// <summary>
        /// Gets the bounding box of the tile in Mercator coordinates.
        /// </summary>
        /// <param name="tilePosition">The tile id to calculate the box.</param>
        /// <returns>The bounding box.</returns>
        public static MercatorBoundingBox ToMercatorBoundingBox(this TilePosition tilePosition)
        {
            double tilePerDimension = 1 << tilePosition.LevelOfDetail.Value;
            double minX = (double)tilePosition.X / tilePerDimension - 0.5;
            double maxX = minX + (1 / tilePerDimension);
            // Tile rows count down from the north edge, so row Y spans mercator y from 0.5 - (Y +
            // 1) / n to 0.5 - Y / n. At level 1, row 0 spans 0 to 0.5.
            double maxY = 0.5 - (double)(tilePosition.Y + 1) / tilePerDimension;
            double minY = maxY + (1 / tilePerDimension);

            var topLeft = new MercatorCoordinate(minX, maxY);
            var bottomRight = new MercatorCoordinate(maxX, minY);
            return new MercatorBoundingBox(topLeft, bottomRight);
        }

        /// <summary>
        /// Given a tile Id, returns the level of detail.
        /// </summary>
        /// <param name="tileId">Tile Id, can not be TileId.Null</param>
        /// <returns>The tile level of detail.</returns>
        public static TileLevelOfDetail CalculateLevelOfDetail(this TileId tileId)
        {
            return (TileLevelOfDetail)TileIds.GetTileLevelOfDetail(tileId.Value);
        }

        /// <summary>
        /// Computes the tile borders on the given bounding box for the given tile id.
        /// </summary>
        /// <param name="tileId">The tile id to use.</param>
        /// <param name="point">The point to compare.</param>
        /// <returns>The borders.</returns>
        public static TileBorders CalculateTileBorders(this TileId tileId, LatLon point)
        {
            var tileBoundingBox = tileId.CalculateGeoBoundingBox();
            return tileBoundingBox.CalculateTileBorders(point);
        }

        /// <summary>
        /// Computes the tile borders on the given bounding box for the given tile id.
        /// </summary>
        /// <param name="tileBoundingBox">The bounding box to use, can be derived from bounding box to rectangle.</param>
        /// <param name="point">The point to compare to the tile boundaries.</param>
        /// <returns>The borders.</returns>
        public static TileBorders CalculateTileBorders(this GeoBoundingBox tileBoundingBox, LatLon point)
        {
            var result = TileBorders.None;
            // Edges match only on exact double equality, so a point counts as on a border only
            // when it holds the very value the bounds carry, such as one taken from
            // CalculateBounds for the same tile. A corner point gets two flags, such as North |
            // East.
            if (point.LatitudeInDegrees <= tileBoundingBox.TopRight.LatitudeInDegrees
                && point.LatitudeInDegrees >= tileBoundingBox.BottomLeft.LatitudeInDegrees)
            {
                // Because of the else, a box of zero width reports East and never West; North
                // likewise wins over South below.
                if (point.LongitudeInDegrees == tileBoundingBox.TopRight.LongitudeInDegrees)
                {
                    result |= TileBorders.East;
                }
                else if (point.LongitudeInDegrees == tileBoundingBox.BottomLeft.LongitudeInDegrees)
                {
                    result |= TileBorders.West;
                }
            }

            if (point.LongitudeInDegrees <= tileBoundingBox.TopRight.LongitudeInDegrees
                && point.LongitudeInDegrees >= tileBoundingBox.BottomLeft.LongitudeInDegrees)
            {
                if (point.LatitudeInDegrees == tileBoundingBox.TopRight.LatitudeInDegrees)
                {
                    result |= TileBorders.North;
                }
                else if (point.LatitudeInDegrees == tileBoundingBox.BottomLeft.LatitudeInDegrees)
                {
                    result |= TileBorders.South;
                }
            }

            return result;
        }

        /// <summary>
        /// Calculate Lat/Lon at tile offset
        /// </summary>
        /// <param name="tileId">Tile Id</param>
        /// <param name="xPixel">X pixel coordinate, can be anywhere within the bounds of the tile</param>
        /// <param name="yPixel">Y pixel coordinate, can be anywhere within the bounds of the tile</param>
        /// <param name="pixelWidth">The width of the tile</param>
        /// <param name="pixelHeight">The height of the tile</param>
        /// <returns>The latitude and longitude at the pixel.</returns>
        public static LatLon CalculateLatLongAtPixel(this TileId tileId, int xPixel, int yPixel, int pixelWidth, int pixelHeight)
        {
            // Dividing by size minus one maps the first pixel to one edge and the last pixel to
            // the opposite edge, so both tile edges are reachable. For width 256, pixel 255 gives
            // ratio 1; for a size of 0 or 1 the ratio is 0.
            double xPixelRatio = pixelWidth > 1 ? (double)xPixel / (pixelWidth - 1) : 0;
            double yPixelRatio = pixelHeight > 1 ? (double)yPixel / (pixelHeight - 1) : 0;

            double mercatorX;
            double mercatorY;
            var tilePosition = tileId.ToTilePosition();

            int dimensionTilesPerLod = 1 << tilePosition.LevelOfDetail.Value;
            int minMercatorXPixelsAtStartOfTile = tilePosition.X;
            // Rows are flipped so the count starts at the south edge. yPixel 0 is the tile's south
            // edge, and larger yPixel values move north.
            int minMercatorYPixelsAtStartOfTile = dimensionTilesPerLod - tilePosition.Y - 1;
            double mercatorDistancePerTile = 1.0 / dimensionTilesPerLod;

            // Mercator X and Y.
            mercatorX = mercatorDistancePerTile * (minMercatorXPixelsAtStartOfTile + xPixelRatio) - 0.5;
            mercatorY = mercatorDistancePerTile * (minMercatorYPixelsAtStartOfTile + yPixelRatio) - 0.5;

            // Scaling by 2π turns the mercator unit square into radians: x becomes longitude
            // directly, and y becomes the mercator ordinate.
            mercatorX *= 2.0 * Math.PI;
            mercatorY *= 2.0 * Math.PI;
            // Inverse Mercator: π/2 - 2·atan(e^-y) equals 2·atan(e^y) - π/2. y = 0 gives latitude
            // 0, and y = π, the top edge, gives about 85.05 degrees.
            mercatorY = ((Math.PI / 2.0) - 2.0 * Math.Atan(Math.Exp(-1.0 * mercatorY)));

            // mercatorY now holds the latitude in radians and mercatorX the longitude.
            return LatLon.FromRadians(mercatorY, mercatorX);
        }

        /// <summary>
        /// Return a tile position built from its corresponding TileId and a TileLevelOfDetail.
        /// </summary>
        /// <param name="tileId">The tileId to find the position of.</param>
        /// <param name="levelOfDetail">The tile level of detail to distinguish tiles with same quad key but at different level of detail.</param>
        /// <returns>The tile position.</returns>
        public static TilePosition ToTilePosition(this TileId tileId, TileLevelOfDetail levelOfDetail)
        {
            long keyWithoutLevel = tileId.Value;
            TileIds.DecodeTileIdParts(keyWithoutLevel, levelOfDetail.Value, out int x, out int y);
            return new TilePosition(levelOfDetail, x, y);
        }

        /// <summary>
        /// Returns a tile position built from its corresponding TileId.
        /// </summary>
        /// <param name="tileId">The tileId to find the position of.</param>
        /// <returns>The tile position.</returns>
        public static TilePosition ToTilePosition(this TileId tileId)
        {
            TileLevelOfDetail levelOfDetail = tileId.CalculateLevelOfDetail();
            return tileId.ToTilePosition(levelOfDetail);
        }

        /// <summary>
        /// Returns a tile id built from the tile position.
        /// </summary>
        /// <param name="tilePosition">The position to find the tileId of.</param>
        /// <returns>The tileId</returns>
        public static TileId ToTileId(this TilePosition tilePosition)
        {
            return new TileId(tilePosition);
        }

        /// <summary>
        /// Computes the tile id of the parent of the given tile id that is in the collection of levels of detail to check.
        /// </summary>
        /// <param name="tileId">The tile id to find the parent of.</param>
        /// <param name="levelsOfDetailToCheck">The collection of valid levels of detail.</param>
        /// <returns>The parent.</returns>
        /// <exception cref="ArgumentException">If you call against a top lod tile.</exception>
        public static TileId GetParent(this TileId tileId, IEnumerable<TileLevelOfDetail> levelsOfDetailToCheck)
        {
            if (!tileId.TryGetParent(levelsOfDetailToCheck, out TileId parentTileId))
            {
                throw new ArgumentException("Can't get a parent of tile at lowest Lod.", nameof(tileId));
            }

            return parentTileId;
        }

        /// <summary>
        /// Tries to get the parent Tile Id, if the provided level of detail is in the levels of detail to check.
        /// </summary>
        /// <param name="tileId">The tile id for which to try and get the parent.</param>
        /// <param name="levelsOfDetailToCheck">The levels of detail to check against for finding the parent.</param>
        /// <param name="parent">The output param for the found parent.</param>
        /// <returns>True if a parent is found.</returns>
        public static bool TryGetParent(this TileId tileId, IEnumerable<TileLevelOfDetail> levelsOfDetailToCheck, out TileId parent)
        {
            var result = tileId;
            do
            {
                // The do-while always steps up at least once, so the tile's own level is never
                // accepted even if listed. levelsOfDetailToCheck is enumerated once per step. On
                // failure, parent holds whatever the single-step TryGetParent produced.
                var success = result.TryGetParent(out result);
                if (!success)
                {
                    parent = result;
                    return false;
                }
            }
            while (!levelsOfDetailToCheck.Contains(result.CalculateLevelOfDetail()));

            parent = result;
            return true;
        }

        /// <summary>
        /// Tries to get the parent Tile Id, if the provided level of detail is what would be expected.
        /// </summary>
        /// <param name="tileId">The tile id for which to try and get the parent.</param>
        /// <param name="validLevelOfDetail">The level of detail that is valid to check.</param>
        /// <param name="parent">The output param for the found parent.</param>
        /// <returns>True if a parent is found.</returns>
        public static bool TryGetParent(this TileId tileId, TileLevelOfDetail validLevelOfDetail, out TileId parent)
        {
            var result = tileId;
            do
            {
                // If validLevelOfDetail is not above the tile's level, the walk never meets it and
                // runs until no parent is left, returning false.
                var success = result.TryGetParent(out result);
                if (!success)
                {
                    parent = result;
                    return false;
                }
            }
            while (result.CalculateLevelOfDetail() != validLevelOfDetail);

            parent = result;
            return true;
        }

        /// <summary>
        /// Returns the a given tile's parent that is delta levels higher, if delta < 0 or >= LOD then parent is null tile.
        /// </summary>
        /// <param name="tilePosition">The tile position for which to try and get the parent.</param>
        /// <param name="delta">The amount of zoom levels higher to get the parent.</param>
        /// <param name="parentTilePosition">the output param for the found parent.</param>
        /// <remarks>
        /// If no parent is found, returns false and parent tile is (0, 0, 0).
        /// </remarks>
        /// <returns>
        /// True if a parent is found.
        /// </returns>
        public static bool TryGetParent(this TilePosition tilePosition, short delta, out TilePosition parentTilePosition)
        {
            // Succeeds only for 0 <= delta < level, so a successful result is at level 1 or
            // deeper; delta 0 returns an equal position.
            if (delta >= tilePosition.LevelOfDetail.Value || delta < 0)
            {
                parentTilePosition = new TilePosition(new TileLevelOfDetail(0), 0, 0);
                return false;
            }

            // Each level up halves both coordinates; for example, (5, 3) with delta 1 becomes (2,
            // 1).
            parentTilePosition = new TilePosition(new TileLevelOfDetail((short)(tilePosition.LevelOfDetail.Value - delta)), tilePosition.X >> delta, tilePosition.Y >> delta);
            return true;
        }

        /// <summary>
        /// Checks the provided tile position against this position for a parent relationship.
        /// </summary>
        /// <param name="tilePosition">The tile for which to try to match relationships.</param>
        /// <param name="otherTilePosition">The child tile.</param>
        /// <returns>True if they are in a parent child relationship.</returns>
        public static bool IsParentOf(this TilePosition tilePosition, TilePosition otherTilePosition)
        {
            var destinationLod = otherTilePosition.LevelOfDetail.Value;
            var sourceLod = tilePosition.LevelOfDetail.Value;
            var zoomDifference = destinationLod - sourceLod;
            // True for any strict ancestor, not only the direct parent, and false for equal
            // positions. For example, level 1 (1, 0) is a parent of level 2 (3, 1), since 3 >> 1 =
            // 1 and 1 >> 1 = 0.
            return zoomDifference > 0
                && otherTilePosition.X >> zoomDifference == tilePosition.X
                && otherTilePosition.Y >> zoomDifference == tilePosition.Y;
        }

        /// <summary>
        /// Gets the global Ids of the direct children of the tile id
        /// </summary>
        /// <param name="tileId">The tile id whose childrens to get</param>
        /// <param name="output">The output array. Must be of length 4. Output will start from index 0.</param>
        public static void GetChildren(this TileId tileId, TileId[] output)
        {
            if (output == null)
            {
                throw new ArgumentNullException(nameof(output));
            }

            // Longer arrays are accepted; entries past index 3 are left untouched.
            if (output.Length < 4)
            {
                throw new ArgumentException("Argument must be of length 4", nameof(output));
            }

            // An id carries one base-4 digit per level below the root, so a child id is the parent
            // id shifted two bits plus its quadrant digit: 0 NW, 1 NE, 2 SW, 3 SE, as GetQuadrant
            // reads them. The root id 1 has children 4 to 7.
            var tileValueShifted = tileId.Value << 2;

            output[0] = new TileId((tileValueShifted) + 0L);
            output[1] = new TileId((tileValueShifted) + 1L);
            output[2] = new TileId((tileValueShifted) + 2L);
            output[3] = new TileId((tileValueShifted) + 3L);
        }

        /// <summary>
        /// Computes the four tile ids of the children of the provided tile position. Children is defined as the one level of detail next.
        /// </summary>
        /// <param name="tilePosition">The tile for which to get the children.</param>
        /// <param name="output">The output array. Must be of length 4. Output will start from index 0.</param>
        public static void GetChildrenTileIds(this TilePosition tilePosition, TileId[] output)
        {
            if (output == null)
            {
                throw new ArgumentNullException(nameof(output));
            }

            if (output.Length < 4)
            {
                throw new ArgumentException("Argument must be of length 4", nameof(output));
            }

            // Children are written in the order (2x, 2y), (2x + 1, 2y), (2x, 2y + 1), (2x + 1, 2y
            // + 1).
            int xValueShifted = tilePosition.X << 1;
            int yValueShifted = tilePosition.Y << 1;

            output[0] = new TilePosition(new TileLevelOfDetail((short)(tilePosition.LevelOfDetail.Value + 1)), xValueShifted, yValueShifted).ToTileId();
            output[1] = new TilePosition(new TileLevelOfDetail((short)(tilePosition.LevelOfDetail.Value + 1)), xValueShifted + 1, yValueShifted).ToTileId();
            output[2] = new TilePosition(new TileLevelOfDetail((short)(tilePosition.LevelOfDetail.Value + 1)), xValueShifted, yValueShifted + 1).ToTileId();
            output[3] = new TilePosition(new TileLevelOfDetail((short)(tilePosition.LevelOfDetail.Value + 1)), xValueShifted + 1, yValueShifted + 1).ToTileId();
        }

        /// <summary>
        /// Gets the global Ids of the children of the tile id at the desired level. Performs ordinarily, but output contains only leaf children
        /// rather than the full quadtree.
        /// </summary>
        /// <remarks>
        /// Output is in contiguous Morton code (Z-Order) order. For example the children of tile (2,1) at level 2 to level 3 will output:
        /// (4,2), (5,2), (4,3), (5,3).
        /// </remarks>
        /// <param name="tileId">The tile id whose children to get.</param>
        /// <param name="levelOfDetail">The level of detail to get the at. This must be greater than or equal to the level
        /// of detail of the given tile.</param>
        /// <returns>The children tile ids.</returns>
        public static IReadOnlyList<TileId> GetChildrenAtLevelOfDetail(this TileId tileId, TileLevelOfDetail levelOfDetail)
        {
            var childrenTileIds = new List<TileId>();
            TileLevelOfDetail tileLevelOfDetail = tileId.CalculateLevelOfDetail();
            if (levelOfDetail.Value < tileLevelOfDetail.Value)
            {
                throw new ArgumentOutOfRangeException("levelOfDetail", "Requested level must be greater than or equal to the given tile.");
            }

            // After k steps these are the all-north-west and all-south-east descendants. Their ids
            // are the tile id shifted 2k bits plus all-zero and all-three digits, and every id
            // between them is a descendant at that level. For example, root 1 two levels down
            // gives ids 16 to 31, which is 16 tiles. The list holds 4^k entries; k = 0 returns the
            // tile itself.
            TileId northWestChild = tileId;
            TileId southEastChild = tileId;
            while (tileLevelOfDetail.Value < levelOfDetail.Value)
            {
                northWestChild = northWestChild.GetChild(TileQuadrant.Northwest);
                southEastChild = southEastChild.GetChild(TileQuadrant.Southeast);
                tileLevelOfDetail = new TileLevelOfDetail((byte)(tileLevelOfDetail.Value + 1));
            }

            // In Z-Order all children at the next level start at the northwest child (which starts the full set) of the tile
            // and they increment contiguously by one till you get to the first leaf of the southeast child
            for (long id = northWestChild.Value; id <= southEastChild.Value; id++)
            {
                childrenTileIds.Add(new TileId(id));
            }

            return childrenTileIds;
        }

        /// <summary>
        /// Gets the global Id of the parent of the tile id at the desired level
        /// </summary>
        /// <param name="tileId">The tile id whose parent to get.</param>
        /// <param name="levelOfDetail">The level of detail to get the parent at.</param>
        /// <returns>The parent tile id.</returns>
        public static TileId GetParentAtLevelOfDetail(this TileId tileId, TileLevelOfDetail levelOfDetail)
        {
            TileLevelOfDetail tileLevelOfDetail = tileId.CalculateLevelOfDetail();

            var levelDiff = tileLevelOfDetail.Value - levelOfDetail.Value;
            if (levelDiff < 0)
            {
                throw new ArgumentOutOfRangeException("levelOfDetail", "Requested level must be less than or equal to the given tile.");
            }

            // Each level removes one two-bit quadrant digit; for example, 31 two levels up is 31
            // >> 4 = 1. Equal levels return the same id.
            return new TileId(tileId.Value >> (levelDiff << 1));
        }

        /// <summary>
        /// Determine the quadrant of the tile in it's parent
        /// </summary>
        /// <param name="tileId">The tile id to get the quadrant of.</param>
        /// <returns>The quadrant.</returns>
        /// <exception cref="NotSupportedException">If the tile has a LOD of 0 which has no quadrant.</exception>
        public static TileQuadrant GetQuadrant(this TileId tileId)
        {
            // Reads the last quadrant digit, the one GetChild appends.
            switch (tileId.Value & ((1L << 2) - 1))
            {
                case 0: return TileQuadrant.Northwest;
                case 1: return TileQuadrant.Northeast;
                case 2: return TileQuadrant.Southwest;
                case 3: return TileQuadrant.Southeast;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the global Id of a specific child
        /// </summary>
        /// <param name="tileId">The global tile id.</param>
        /// <param name="quadrant">The quadrant for which to get the child.</param>
        /// <returns>The child tile id.</returns>
        public static TileId GetChild(this TileId tileId, TileQuadrant quadrant)
        {
            return new TileId((tileId.Value << 2) + (int)quadrant);
        }

        /// <summary>
        /// Computes a list of tile ids for the current tile as well as it's eight surrounding neighbors.
        /// </summary>
        /// <param name="tileId">The tile for which to compute.</param>
        /// <returns>The collection of tile ids.</returns>
        public static List<TileId> GetNeighbors(this TileId tileId)
        {
            var neighbors = new List<TileId>();
            // Order is self, west and east, then north with its west and east, then south with its
            // west and east. A missing north or south row drops its three entries, leaving 3, 6 or
            // 9 ids.
            neighbors.Add(tileId);
            neighbors.Add(tileId.GetWest());
            neighbors.Add(tileId.GetEast());
            var north = tileId.GetNorth();
            if (north != TileId.Null)
            {
                neighbors.Add(north);
                neighbors.Add(north.GetWest());
                neighbors.Add(north.GetEast());
            }

            var south = tileId.GetSouth();
            if (south != TileId.Null)
            {
                neighbors.Add(south);
                neighbors.Add(south.GetWest());
                neighbors.Add(south.GetEast());
            }

            return neighbors;
        }

        /// <summary>
        /// Converts a tile position to the corresponding quad key string.
        /// </summary>
        /// <param name="tilePosition">The tile position to convert.</param>
        /// <returns>The string representation of the quad key.</returns>
        public static string GetQuadKey(this TilePosition tilePosition)
        {
            int detailLevel = tilePosition.LevelOfDetail.Value;
            // Level 0 and below produce an empty key.
            if (detailLevel <= 0)
            {
                return string.Empty;
            }

            char[] quadKeyChars = new char[detailLevel];

            // Digits run from the most significant bit, and each is the X bit plus twice the Y
            // bit. For example, level 3 with X = 3 and Y = 5 gives "213".
            for (int i = detailLevel; i > 0; i--)
            {
                char quadKeyChar = '0';
                int mask = 1 << (i - 1);

                if ((tilePosition.X & mask) != 0)
                {
                    quadKeyChar++;
                }

                if ((tilePosition.Y & mask) != 0)
                {
                    quadKeyChar++;
                    quadKeyChar++;
                }

                quadKeyChars[detailLevel - i] = quadKeyChar;
            }

            return new string(quadKeyChars);
        }

        /// <summary>
        /// Tries to get the child tile ids with at least the provided levels of detail.
        /// </summary>
        /// <param name="tileId">The tile id for which to try to get the children.</param>
        /// <param name="levelsOfDetailToCheck">The levels of detail that can be returned.</param>
        /// <param name="children">The output collection of child tile ids.</param>
        /// <returns>True if the tile has children of all provided levels of detail.</returns>
        public static bool TryGetChildren(this TileId tileId, IEnumerable<TileLevelOfDetail> levelsOfDetailToCheck, out TileId[] children)
        {
            children = null;
            // Breadth-first: each dequeue appends four children, so when the front first reaches a
            // listed level, the queue holds every descendant at that level. For example, a listed
            // level two below the tile returns 16 ids. The tile's own level is never accepted. The
            // queue never empties, so if no deeper level is listed the loop ends only when a tile
            // has no children, returning false with children null.
            Queue<TileId> queue = new Queue<TileId>();
            queue.Enqueue(tileId);
            do
            {
                var currentId = queue.Dequeue();
                if (currentId.TryGetChildren(out TileId[] immediateChildren))
                {
                    foreach (var child in immediateChildren)
                    {
                        queue.Enqueue(child);
                    }
                }
                else
                {
                    return false;
                }
            }
            while (queue.Count > 0 && !levelsOfDetailToCheck.Contains(queue.Peek().CalculateLevelOfDetail()));

            children = queue.ToArray();
            return true;
        }

        private static int Wrap(int value, int max)
        {
            // C# % keeps the sign of the dividend, so adding max before the second % maps
            // negatives into 0..max-1. For example, Wrap(-1, 4) is (-1 + 4) % 4 = 3. max must be
            // positive.
            return ((value % max) + max) % max;
        }

        /// <summary>
        /// Calculates the 4 side planes that make up the tileId in 3D space.
        /// </summary>
        /// <param name="tileId">The tile id whose planes to calculate.</param>
        /// <param name="west">Out param defining the west plane.</param>
        /// <param name="east">Out param defining the east plane.</param>
        /// <param name="south">Out param defining the south plane.</param>
        /// <param name="north">Out param defining the north plane.</param>
        public static void CalculateSidePlanes(this TileId tileId, out Plane3D west, out Plane3D east, out Plane3D south, out Plane3D north)
        {
            double westLongitudeInDegrees;
            double eastLongitudeInDegrees;
            double southLatitudeInDegrees;
            double northLatitudeInDegrees;

            tileId.CalculateBounds(
                out westLongitudeInDegrees,
                out eastLongitudeInDegrees,
                out southLatitudeInDegrees,
                out northLatitudeInDegrees);
            var northEast = new LatLon(northLatitudeInDegrees, eastLongitudeInDegrees);

            var southEast = new LatLon(southLatitudeInDegrees, eastLongitudeInDegrees);
            // Each raised point lies at altitude 1000 above a corner, so each plane passes through
            // two surface corners and a point above one of them. The final flag is true for west
            // and south and false for east and north.
            var southEastBase = new LatLonAlt(southEast, 1000);

            var southWest = new LatLon(southLatitudeInDegrees, westLongitudeInDegrees);
            var southWestBase = new LatLonAlt(southWest, 1000);

            var northWest = new LatLon(northLatitudeInDegrees, westLongitudeInDegrees);
            var northWestBase = new LatLonAlt(northWest, 1000);

            Vector3D posNorthEastTop = Wgs84Datum.FromLatLon(northEast);
            Vector3D posNorthWestTop = Wgs84Datum.FromLatLon(northWest);
            Vector3D posSouthEastTop = Wgs84Datum.FromLatLon(southEast);
            Vector3D posSouthWestTop = Wgs84Datum.FromLatLon(southWest);

            // This raised south-west point is shared by the west and south planes.
            Vector3D negSouthWestBase = Wgs84Datum.FromLatLonAlt(southWestBase);

            west = Plane3D.FromPoints(posNorthWestTop, posSouthWestTop, negSouthWestBase, true);
            east = Plane3D.FromPoints(posNorthEastTop, posSouthEastTop, Wgs84Datum.FromLatLonAlt(southEastBase), false);
            south = Plane3D.FromPoints(negSouthWestBase, posSouthWestTop, posSouthEastTop, true);
            north = Plane3D.FromPoints(Wgs84Datum.FromLatLonAlt(northWestBase), posNorthWestTop, posNorthEastTop, false);
        }

        /// <summary>
        /// Generates a list of tiles covered by the aoi, at the desired level of detail.
        /// </summary>
        /// <param name="ring">The area of interest to check.</param>
        /// <param name="levelOfDetail">The level of detail to check tiles against.</param>
        /// <returns>The list of tiles that cover the aoi.</returns>
        public static IEnumerable<TileId> CalculateOverlappingTiles(IList<LatLon> ring, TileLevelOfDetail levelOfDetail)
        {
            // Id 1 is the root. The search descends from it and prunes any tile whose bounds miss
            // the ring, so only overlapping subtrees are visited.
            TileId rootTileId = new TileId(1L);
            return EnumerateOverlappingTiles(rootTileId);

            IEnumerable<TileId> EnumerateOverlappingTiles(TileId tileId)
            {
                // Runs lazily: ring and levelOfDetail are read during enumeration, so changing the
                // list afterwards changes the result. Tiles come out depth-first in NW, NE, SW, SE
                // order, and each yielded id passes through one nested iterator per level.
                var tileBounds = tileId.CalculateGeoBoundingBox();
                if (!tileBounds.Overlaps(ring))
                {
                    yield break;
                }

                var tileLevelOfDetail = tileId.CalculateLevelOfDetail();
                // Tiles at or past the requested level are yielded as they are.
                if (tileLevelOfDetail.Value < levelOfDetail.Value)
                {
                    var childIds = new TileId[4];
                    tileId.GetChildren(childIds);
                    foreach (var childId in childIds)
                    {
                        foreach (var overlappingTiles in EnumerateOverlappingTiles(childId))
                        {
                            yield return overlappingTiles;
                        }
                    }
                }
                else
                {
                    yield return tileId;
                }
            }
        }
    }
}
