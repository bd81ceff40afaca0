namespace Microsoft.Geospatial
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Geographic bounding box.
    /// </summary>
    public struct GeoBoundingBox : IEquatable<GeoBoundingBox>
    {
        /// <summary>
        /// Tolerance in degrees for floating point comparisons.
        /// </summary>
        private const double Epsilon = 1e-9;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeoBoundingBox"/> struct.
        /// </summary>
        /// <param name="bottomLeft">The bottom left corner.</param>
        /// <param name="topRight">The top right corner.</param>
        public GeoBoundingBox(LatLon bottomLeft, LatLon topRight)
        {
            // Latitude order is enforced, but longitude order is not. A BottomLeft longitude
            // greater than TopRight's marks a box crossing ±180; e.g. 170 to -170 spans 20
            // degrees.
            if (bottomLeft.LatitudeInDegrees > topRight.LatitudeInDegrees)
            {
                throw new ArgumentException($"Latitude of min coordinates must be less than Latitude of max coordinate. minCoordinate Latitude={bottomLeft.LatitudeInDegrees}, maxCoordinate Latitude={topRight.LatitudeInDegrees}");
            }

            // Both longitudes must lie in [-180, 180]. Latitude range is not checked here.
            if (bottomLeft.LongitudeInDegrees > 180.0 || bottomLeft.LongitudeInDegrees < -180.0)
            {
                throw new ArgumentException($"minCoordinate Longitude is outside valid range of -180 to 180: {bottomLeft.LongitudeInDegrees}");
            }

            if (topRight.LongitudeInDegrees > 180.0 || topRight.LongitudeInDegrees < -180.0)
            {
                throw new ArgumentException($"maxCoordinate Longitude is outside valid range of -180 to 180: {topRight.LongitudeInDegrees}");
            }

            this.BottomLeft = bottomLeft;
            this.TopRight = topRight;
        }

        /// <summary>
        /// Gets the bottom left coordinate (min).
        /// </summary>
        public LatLon BottomLeft { get; private set; }

        /// <summary>
        /// Gets the top right coordinate (max).
        /// </summary>
        public LatLon TopRight { get; private set; }

        /// <summary>
        /// Gets the center of this bounding box.
        /// </summary>
        public LatLon Center
        {
            get
            {
                // For a box crossing ±180, the plain average lands on the far side, so 180 is
                // added. For example, 170 and -170 average to 0, which is shifted to 180.
                return new LatLon(
                    0.5 * (this.BottomLeft.LatitudeInDegrees + this.TopRight.LatitudeInDegrees),
                    0.5 * (this.BottomLeft.LongitudeInDegrees + this.TopRight.LongitudeInDegrees) + (this.BottomLeft.LongitudeInDegrees <= this.TopRight.LongitudeInDegrees ? 0 : 180));
            }
        }

        /// <summary>
        /// Gets the corners of this bounding box, starting with top left and ending with bottom left (min).
        /// </summary>
        public IEnumerable<LatLon> Corners
        {
            get
            {
                // Yields top left, top right, bottom right, bottom left. Equals never uses this
                // order; it compares only the two stored corners.
                yield return new LatLon(this.TopRight.LatitudeInDegrees, this.BottomLeft.LongitudeInDegrees);
                yield return this.TopRight;
                yield return new LatLon(this.BottomLeft.LatitudeInDegrees, this.TopRight.LongitudeInDegrees);
                yield return this.BottomLeft;
            }
        }

        /// <summary>
        /// Determines whether this bounding box intersects with the supplied <paramref name="location"/>.
        /// </summary>
        /// <param name="location">Location to check.</param>
        /// <returns>True if this bounding box intersects with the supplied <paramref name="location"/>.</returns>
        public bool Intersects(LatLon location)
        {
            // Latitude bounds are inclusive, so points on the edge count as inside.
            if (location.LatitudeInDegrees < this.BottomLeft.LatitudeInDegrees ||
                location.LatitudeInDegrees > this.TopRight.LatitudeInDegrees)
            {
                return false;
            }

            var longitude = LatLon.WrapLongitude(location.LongitudeInDegrees);
            if (this.BottomLeft.LongitudeInDegrees <= this.TopRight.LongitudeInDegrees)
            {
                return longitude <= this.TopRight.LongitudeInDegrees && longitude >= this.BottomLeft.LongitudeInDegrees;
            }
            else
            {
                // For a box crossing ±180, the inside is the two outer pieces, so meeting either
                // bound is enough. With 170 to -170, both 175 and -175 are inside and 0 is not.
                return longitude <= this.TopRight.LongitudeInDegrees || longitude >= this.BottomLeft.LongitudeInDegrees;
            }
        }

        /// <summary>
        /// Determines whether this bounding box intersects with the <paramref name="other"/> bounding box.
        /// </summary>
        /// <param name="other">The <paramref name="other"/> bounding box.</param>
        /// <returns>True if this bounding box intersects with the <paramref name="other"/> bounding box.</returns>
        public bool Intersects(GeoBoundingBox other)
        {
            // Empty or disjoint Y values.
            if (other.TopRight.LatitudeInDegrees < this.BottomLeft.LatitudeInDegrees ||
                other.BottomLeft.LatitudeInDegrees > this.TopRight.LatitudeInDegrees)
            {
                return false;
            }

            // Convert both bounding boxes to unwrapped longitude space, regardless of left/right, with left longitude min value.
            var myIsCrossDateLine = this.TopRight.LongitudeInDegrees < this.BottomLeft.LongitudeInDegrees;
            var myLeftLongitude = this.BottomLeft.LongitudeInDegrees;
            // Adding 360 to the right edge of a crossing box makes right exceed left: 170 to -170
            // becomes 170 to 190.
            var myRightLongitude = this.TopRight.LongitudeInDegrees + (myIsCrossDateLine ? 360 : 0);

            var otherIsCrossDateLine = other.TopRight.LongitudeInDegrees < other.BottomLeft.LongitudeInDegrees;
            var otherLeftLongitude = other.BottomLeft.LongitudeInDegrees;
            var otherRightLongitude = other.TopRight.LongitudeInDegrees + (otherIsCrossDateLine ? 360 : 0);

            // If the other.Center is "closer" to us on the other side, shift into that position.
            var turns = other.Center.LongitudeInDegrees - this.Center.LongitudeInDegrees;
            // If the centers are more than half a turn apart, this box moves a full turn toward
            // the other so both compare in one window. Centers -175 and 175 give turns 350, so
            // this box shifts by +360.
            if (Math.Abs(turns) > 180)
            {
                myLeftLongitude += Math.Sign(turns) * 360;
                myRightLongitude += Math.Sign(turns) * 360;
            }

            // Return false if there's a gap in longitude space between the two boxes.
            return otherRightLongitude >= myLeftLongitude && myRightLongitude >= otherLeftLongitude;
        }

        /// <summary>
        /// Returns whether the outline of this bounding box overlaps (i.e. crosses) the outline of the polygon with vertices defined by <paramref name="ring"/>.
        /// </summary>
        public bool Overlaps(IList<LatLon> ring)
        {
            if (ring == null)
            {
                throw new ArgumentNullException(nameof(ring));
            }

            // Three tests run in order: a box corner against the ring, a ring vertex inside the
            // box, then each ring edge against the box outline. The first hit returns true.
            foreach (var cornerLatLon in this.Corners)
            {
                if (cornerLatLon.Overlaps(ring))
                {
                    return true;
                }
            }

            foreach (var point in ring)
            {
                if (this.Intersects(point))
                {
                    return true;
                }
            }

            // The modulo closes the ring by pairing the last vertex with the first. An empty ring
            // reaches here and returns false.
            for (var i = 0; i < ring.Count; ++i)
            {
                if (this.Overlaps(ring[i], ring[(i + 1) % ring.Count]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns whether the line segment joining <paramref name="p1"/> and <paramref name="p2"/> overlaps (i.e. crosses) the outline of the rectangle
        /// defined by this bounding box.
        /// </summary>
        /// <param name="p1">One end of the line segment to check intersection with.</param>
        /// <param name="p2">The other end of the line segment to check intersection with.</param>
        /// <returns>True if the line defined by <paramref name="p1"/> and <paramref name="p2"/> overlaps the rectangle, otherwise false.</returns>
        public bool Overlaps(LatLon p1, LatLon p2)
        {
            // Quick check to see whether the whole segment is outside the bounding box.
            if (p1.LongitudeInDegrees > this.TopRight.LongitudeInDegrees && p2.LongitudeInDegrees > this.TopRight.LongitudeInDegrees ||
                p1.LongitudeInDegrees < this.BottomLeft.LongitudeInDegrees && p2.LongitudeInDegrees < this.BottomLeft.LongitudeInDegrees ||
                p1.LatitudeInDegrees > this.TopRight.LatitudeInDegrees && p2.LatitudeInDegrees > this.TopRight.LatitudeInDegrees ||
                p1.LatitudeInDegrees < this.BottomLeft.LatitudeInDegrees && p2.LatitudeInDegrees < this.BottomLeft.LatitudeInDegrees)
            {
                return false;
            }

            bool initialized = false; // Have we examined any corners yet?
            bool bSign = false; // Was the previous corner positive?
            foreach (var corner in this.Corners)
            {
                // Linear equation derived by setting x,y at location corner and solving for k (via Cramer's method):
                // | p1.Lon   p1.Lat   1 |
                // | p2.Lon   p2.Lat   1 |   =   k
                // | corner.Lon corner.Lat 1 |
                // k > 0 equals corner is "left" of the line, k < 0 equals corner is "right" of the line.

                var k = (p2.LatitudeInDegrees - p1.LatitudeInDegrees) * corner.LongitudeInDegrees + (p1.LongitudeInDegrees - p2.LongitudeInDegrees) * corner.LatitudeInDegrees + (p2.LongitudeInDegrees * p1.LatitudeInDegrees - p1.LongitudeInDegrees * p2.LatitudeInDegrees);
                // k is a product of degree differences, so Epsilon bounds squared degrees, not a
                // distance.
                if (Math.Abs(k) <= Epsilon)
                {
                    return true; // The line crosses through a bounding box corner.
                }

                // The first corner sets the reference sign. Any later corner with the other sign
                // means the line separates corners.
                bool cSign = k > 0.0;
                if (initialized == false)
                {
                    bSign = cSign;
                    initialized = true;
                }
                else if (bSign != cSign) // signs are different
                {
                    return true; // The corners are on either side of the line.
                }
            }

            // Reached only when all four corners give the same sign.
            return false; // All the corners are on the same side of the line.
        }

        /// <summary>
        /// Converts this <see cref="GeoBoundingBox"/> to a <see cref="MercatorBoundingBox"/>.
        /// </summary>
        /// <returns>The mercator version of this <see cref="GeoBoundingBox"/>.</returns>
        public MercatorBoundingBox ToMercatorBoundingBox()
        {
            var bottomLeft = this.BottomLeft.ToMercatorCoordinate();
            var topRight = this.TopRight.ToMercatorCoordinate();
            return new MercatorBoundingBox(in bottomLeft, in topRight);
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string" /> that represents this instance.</returns>
        public override string ToString()
        {
            return $"BottomLeft={this.BottomLeft}, TopRight={this.TopRight}";
        }

        /// <summary>
        /// Returns true if this <see cref="GeoBoundingBox"/> is approximately equal to another.
        /// </summary>
        /// <param name="obj">Other object.</param>
        /// <returns>Is approximately equal to another.</returns>
        public override bool Equals(object obj)
        {
            if (obj is GeoBoundingBox)
            {
                var other = (GeoBoundingBox)obj;
                return this.Equals(other);
            }

            return false;
        }

        /// <summary>
        /// Returns true if this <see cref="GeoBoundingBox"/> is approximately equal to another.
        /// </summary>
        /// <param name="other">Other <see cref="GeoBoundingBox"/>.</param>
        /// <returns>Is approximately equal to another.</returns>
        public bool Equals(GeoBoundingBox other)
        {
            // Compares corner by corner. GetHashCode hashes the same two corners, so the two must
            // change together.
            return this.BottomLeft.Equals(other.BottomLeft) && this.TopRight.Equals(other.TopRight);
        }

        /// <summary>
        /// Compares two <see cref="GeoBoundingBox"/> values for equality.
        /// </summary>
        /// <param name="box1">First <see cref="GeoBoundingBox"/> to compare.</param>
        /// <param name="box2">Second <see cref="GeoBoundingBox"/> to compare.</param>
        /// <returns>Whether the two <see cref="GeoBoundingBox"/> values are equal.</returns>
        public static bool operator ==(GeoBoundingBox box1, GeoBoundingBox box2)
        {
            return box1.Equals(box2);
        }

        /// <summary>
        /// Compares two <see cref="GeoBoundingBox"/> values for inequality.
        /// </summary>
        /// <param name="box1">First <see cref="GeoBoundingBox"/> to compare.</param>
        /// <param name="box2">Second <see cref="GeoBoundingBox"/> to compare.</param>
        /// <returns>Whether the two <see cref="GeoBoundingBox"/> values are not equal.</returns>
        public static bool operator !=(GeoBoundingBox box1, GeoBoundingBox box2)
        {
            return !(box1 == box2);
        }

        /// <summary>
        /// Indicates the hash code of this instance.
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            var hashCode = -1102463388;
            hashCode = (hashCode * -1521134295) + EqualityComparer<LatLon>.Default.GetHashCode(this.BottomLeft);
            return (hashCode * -1521134295) + EqualityComparer<LatLon>.Default.GetHashCode(this.TopRight);
        }
    }
}
