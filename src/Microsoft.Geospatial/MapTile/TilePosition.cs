using System;

namespace Microsoft.Geospatial
{
    /// <summary>
    /// Represents a position of tile at a specific level.
    /// </summary>
    public struct TilePosition : IEquatable<TilePosition>
    {
        /// <summary>
        /// Gets or sets the X position.
        /// </summary>
        public int X { get; set; }

        /// <summary>
        /// Gets or sets the Y position.
        /// </summary>
        public int Y { get; set; }

        /// <summary>
        /// Gets or sets the tile level of detail.
        /// </summary>
        public TileLevelOfDetail LevelOfDetail { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TilePosition"/> struct using x and y coordinates.
        /// </summary>
        /// <param name="levelOfDetail">The location's level of detail.</param>
        /// <param name="x">The location's X coordinate.</param>
        /// <param name="y">The location's Y coordinate.</param>
        public TilePosition(TileLevelOfDetail levelOfDetail, int x, int y)
        {
            // X and Y are stored as given, with no check against the range allowed by the level.
            LevelOfDetail = levelOfDetail;
            X = x;
            Y = y;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TilePosition"/> struct using a LatLon coordinate and <see cref="TileLevelOfDetail"/>.
        /// </summary>
        /// <param name="levelOfDetail">The location's level of detail as a <see cref="TileLevelOfDetail"/>.</param>
        /// <param name="location">The location's coordinates as a <see cref="LatLon"/>.</param>
        public TilePosition(TileLevelOfDetail levelOfDetail, LatLon location)
        {
            // GetTileCoordinates returns the row before the column, hence y before x.
            TileIds.GetTileCoordinates(location.LatitudeInDegrees, location.LongitudeInDegrees, levelOfDetail.Value, out int y, out int x);
            LevelOfDetail = levelOfDetail;
            X = x;
            Y = y;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TilePosition"/> struct using a <see cref="MercatorCoordinate"/> coordinate and a <see cref="TileLevelOfDetail"/>.
        /// </summary>
        /// <param name="levelOfDetail">The location's level of detail as a <see cref="TileLevelOfDetail"/>.</param>
        /// <param name="mercatorCoordinate">The location's coordinates as a <see cref="MercatorCoordinate"/>.</param>
        public TilePosition(TileLevelOfDetail levelOfDetail, in MercatorCoordinate mercatorCoordinate)
        {
            // Same output order as GetTileCoordinates: row first, then column.
            TileIds.GetTileCoordinatesFromMercator(in mercatorCoordinate, levelOfDetail.Value, out int y, out int x);
            LevelOfDetail = levelOfDetail;
            X = x;
            Y = y;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            if (obj is TilePosition tilePosition)
            {
                return this.Equals(tilePosition);
            }

            return false;
        }

        /// <inheritdoc/>
        public bool Equals(TilePosition other)
        {
            // Compares the same three fields as the operators below, so Equals and == always
            // agree.
            return other.LevelOfDetail == this.LevelOfDetail && other.X == this.X && other.Y == this.Y;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // XOR is symmetric in X and Y, so (1, 2) and (2, 1) at the same level share a hash.
            // The struct is mutable, so a position changed after being added to a hashed
            // collection may no longer be found there.
            return LevelOfDetail.GetHashCode() ^ X ^ Y;
        }

        /// <summary>
        /// Checks equality.
        /// </summary>
        /// <param name="left">Left object.</param>
        /// <param name="right">Right object.</param>
        /// <returns>True if equal, else false.</returns>
        public static bool operator ==(TilePosition left, TilePosition right)
        {
            return left.LevelOfDetail == right.LevelOfDetail && left.X == right.X && left.Y == right.Y;
        }

        /// <summary>
        /// Checks inequality.
        /// </summary>
        /// <param name="left">Left object.</param>
        /// <param name="right">Right object.</param>
        /// <returns>True if not equal, else false.</returns>
        public static bool operator !=(TilePosition left, TilePosition right)
        {
            return left.LevelOfDetail != right.LevelOfDetail || left.X != right.X || left.Y != right.Y;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Doubled braces emit literal braces, giving text such as {X=1,Y=2,LevelOfDetail=...}.
            return string.Format(
                "{{X={0},Y={1},LevelOfDetail={2}}}",
                this.X,
                this.Y,
                this.LevelOfDetail);
        }
    }
}
