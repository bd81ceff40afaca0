using System;

namespace Microsoft.Geospatial
{
    /// <summary>
    /// Represents the region of a <see cref="MercatorCoordinate"/> space enclosed by a specified
    /// circle. Since <see cref="MercatorCoordinate"/> space wraps at ±180°, this region might
    /// wrap around as well.
    /// </summary>
    public readonly struct MercatorBoundingCircle : IEquatable<MercatorBoundingCircle>
    {
        /// <summary>
        /// The center of the circle, wrapped between the antimeridians.
        /// </summary>
        private readonly MercatorCoordinate center;

        /// <summary>
        /// The radius of the circle.
        /// </summary>
        private readonly double radius;

        /// <summary>
        /// Square of the radius of the circle.
        /// </summary>
        private readonly double radiusSquared;

        /// <summary>
        /// A boolean which is true if this circle intersects an antimeridian, false otherwise.
        /// </summary>
        private readonly bool crossesAntimeridian;

        /// <summary>
        /// The center of this circle as seen from the other side of the antimeridian. Only valid
        /// if crossesAntimeridian is true.
        /// </summary>
        private readonly MercatorCoordinate mirroredCenter;

        /// <summary>
        /// Gets the center of the circle.
        /// </summary>
        public MercatorCoordinate Center
        {
            get
            {
                return center;
            }
        }

        /// <summary>
        /// Gets the radius of the circle.
        /// </summary>
        public double Radius
        {
            get
            {
                return radius;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MercatorBoundingCircle"/> struct.
        /// </summary>
        /// <param name="center">The center of the circle.</param>
        /// <param name="radius">The radius of the circle.</param>
        public MercatorBoundingCircle(in MercatorCoordinate center, double radius)
        {
            // Wrapping keeps the center X in the same range that Intersects wraps query points
            // into, so the antimeridian test below only has to look one world width to either
            // side.
            this.center = center.Wrap();
            this.radius = radius;
            // Cached so that every test compares squared distances and never takes a square root.
            this.radiusSquared = radius * radius;
            // The circle reaches past an antimeridian when it extends beyond ±0.5. For example, a
            // center at X 0.45 with radius 0.1 reaches 0.55.
            this.crossesAntimeridian = (this.center.X + radius > 0.5) || (this.center.X - radius < -0.5);
            if (this.crossesAntimeridian)
            {
                // The copy is shifted one full world width toward the other side. A center at X
                // 0.45 gets a copy at -0.55, so points just east of -0.5 fall inside it.
                this.mirroredCenter =
                    this.center.X > 0
                        ? new MercatorCoordinate(this.center.X - 1, this.center.Y)
                        : new MercatorCoordinate(this.center.X + 1, this.center.Y);
            }
            else
            {
                // Placeholder only; every read of mirroredCenter is guarded by
                // crossesAntimeridian.
                this.mirroredCenter = MercatorCoordinate.Origin;
            }
        }

        /// <summary>
        /// Determins whether the specified location falls within this circle.
        /// </summary>
        /// <param name="latLon">The location to check.</param>
        /// <returns>True if the location is within this circle, false otherwise.</returns>
        public bool Intersects(LatLon latLon)
        {
            return this.Intersects(latLon.ToMercatorCoordinate());
        }

        /// <summary>
        /// Determins whether the specified mercator coordinate falls within this circle.
        /// </summary>
        /// <param name="mercatorCoordinate">The coordinate to check.</param>
        /// <returns>True if the mercator coordinate is within this circle, false otherwise.</returns>
        public bool Intersects(in MercatorCoordinate mercatorCoordinate)
        {
            // Query points are wrapped into the same range as the center, so a point at X 1.2 is
            // tested as 0.2.
            var wrappedMercatorCoordinate = mercatorCoordinate.Wrap();
            // The boundary is inclusive: a point exactly one radius away intersects.
            if (MercatorCoordinate.DistanceSq(wrappedMercatorCoordinate, this.Center) <= this.radiusSquared)
            {
                return true;
            }

            if (this.crossesAntimeridian == false)
            {
                return false;
            }

            // Second test, against the copy of the circle across the antimeridian.
            return MercatorCoordinate.DistanceSq(wrappedMercatorCoordinate, this.mirroredCenter) <= this.radiusSquared;
        }

        /// <summary>
        /// Determines whether a bounding box is contained wholly by a bounding circle.
        /// </summary>
        /// <param name="mercatorBoundingBox">The bounding box to check for containment.</param>
        /// <returns>True if the bounding box is contained by the bounding circle, false otherwise.</returns>
        public bool Contains(in MercatorBoundingBox mercatorBoundingBox)
        {
            // Each corner is measured to whichever of the two centers is nearer. The box is
            // contained only if the farthest of those corner distances is inside. Corners are used
            // as given, without wrapping.
            if (crossesAntimeridian)
            {
                var distance = Math.Min(
                    MercatorCoordinate.DistanceSq(mercatorBoundingBox.TopRight, mirroredCenter),
                    MercatorCoordinate.DistanceSq(mercatorBoundingBox.TopRight, Center));
                distance = Math.Max(
                    Math.Min(
                        MercatorCoordinate.DistanceSq(mercatorBoundingBox.BottomLeft, mirroredCenter),
                        MercatorCoordinate.DistanceSq(mercatorBoundingBox.BottomLeft, Center)),
                    distance);
                distance = Math.Max(
                    Math.Min(
                        MercatorCoordinate.DistanceSq(
                            new MercatorCoordinate(mercatorBoundingBox.TopRight.X, mercatorBoundingBox.BottomLeft.Y),
                            mirroredCenter),
                        MercatorCoordinate.DistanceSq(
                            new MercatorCoordinate(mercatorBoundingBox.TopRight.X, mercatorBoundingBox.BottomLeft.Y),
                            Center)),
                    distance);
                distance = Math.Max(
                    Math.Min(
                        MercatorCoordinate.DistanceSq(
                            new MercatorCoordinate(mercatorBoundingBox.BottomLeft.X, mercatorBoundingBox.TopRight.Y),
                            mirroredCenter),
                        MercatorCoordinate.DistanceSq(
                            new MercatorCoordinate(mercatorBoundingBox.BottomLeft.X, mercatorBoundingBox.TopRight.Y),
                            Center)),
                    distance);

                // Strict comparison: a corner lying exactly on the circle counts as not contained,
                // unlike the inclusive Intersects tests.
                return distance < this.radiusSquared;
            }

            // A circle is convex, so if all four corners are inside, the whole box is inside.
            var largestDistance = MercatorCoordinate.DistanceSq(mercatorBoundingBox.TopRight, Center);
            largestDistance = Math.Max(
                MercatorCoordinate.DistanceSq(mercatorBoundingBox.BottomLeft, Center),
                largestDistance);
            largestDistance = Math.Max(
                MercatorCoordinate.DistanceSq(
                    new MercatorCoordinate(mercatorBoundingBox.TopRight.X, mercatorBoundingBox.BottomLeft.Y),
                    Center),
                largestDistance);
            largestDistance = Math.Max(
                MercatorCoordinate.DistanceSq(
                    new MercatorCoordinate(mercatorBoundingBox.BottomLeft.X, mercatorBoundingBox.TopRight.Y),
                    Center),
                largestDistance);
            return largestDistance < this.radiusSquared;
        }

        /// <summary>
        /// Checks if this bounding circle intersects the specified bounding box.
        /// </summary>
        /// <param name="mercatorBoundingBox">The bounding box to check.</param>
        /// <returns>
        /// True if this bounding circle intersects the bounding box, false otherwise.
        /// </returns>
        public bool Intersects(in MercatorBoundingBox mercatorBoundingBox)
        {
            var boxCenter = mercatorBoundingBox.Center;
            var center = Center;
            // Only the center nearer the box center is tested, and the closest-point check below
            // then runs once.
            if (crossesAntimeridian && MercatorCoordinate.DistanceSq(boxCenter, center) >
                MercatorCoordinate.DistanceSq(boxCenter, mirroredCenter))
            {
                center = mirroredCenter;
            }

            var cx = boxCenter.X;
            var cy = boxCenter.Y;
            var w = 0.5 * (mercatorBoundingBox.TopRight.X - mercatorBoundingBox.BottomLeft.X);
            var h = 0.5 * (mercatorBoundingBox.TopRight.Y - mercatorBoundingBox.BottomLeft.Y);
            // Clamping the circle center into the box gives the closest box point; dx and dy are
            // zero when the center lies inside the box. Example: box center (0, 0), w = h = 0.1,
            // circle center (0.3, 0.05). X clamps to 0.1, so dx = 0.2 and dy = 0, and 0.04 is
            // compared with the squared radius.
            var dx = center.X - Math.Max(cx - w, Math.Min(center.X, cx + w));
            var dy = center.Y - Math.Max(cy - h, Math.Min(center.Y, cy + h));
            return dx * dx + dy * dy <= this.radiusSquared;
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The bounding circle to compare this instance to.</param>
        /// <returns>True if this instance is equal to the specified bounding circle.</returns>
        public bool Equals(MercatorBoundingCircle other)
        {
            // Compares the wrapped center, so circles built at X 0.7 and X -0.3 with equal radius
            // are equal. The other fields derive from these two.
            return other.Radius == this.Radius && other.Center == this.Center;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // unchecked lets the multiplications wrap on overflow instead of throwing in a checked
            // build.
            unchecked
            {
                var hashCode = 1641483799;
                hashCode = hashCode * -1521134295 + this.Center.GetHashCode();
                hashCode = hashCode * -1521134295 + this.Radius.GetHashCode();
                return hashCode;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return $"{{Center={Center}, Radius={Radius}}}";
        }

        /// <summary>
        /// Checks if this bounding circle is equal to another one.
        /// </summary>
        /// <param name="left">The left side of the equality check.</param>
        /// <param name="right">The right side of the equality check.</param>
        /// <returns>True if the bounding circles are equal, false otherwise.</returns>
        public static bool operator ==(MercatorBoundingCircle left, MercatorBoundingCircle right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Checks if this bounding circle is not equal to another one.
        /// </summary>
        /// <param name="left">The left side of the equality check.</param>
        /// <param name="right">The right side of the equality check.</param>
        /// <returns>True if the bounding circles are not equal, false otherwise.</returns>
        public static bool operator !=(MercatorBoundingCircle left, MercatorBoundingCircle right)
        {
            return !left.Equals(right);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is MercatorBoundingCircle other && this.Equals(other);
        }
    }
}
