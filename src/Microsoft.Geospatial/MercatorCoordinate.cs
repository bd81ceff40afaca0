using System;

namespace Microsoft.Geospatial
{
    /// <summary>
    /// Represents a coordinate in the Mercator coordinate space.
    /// </summary>
    /// <remarks>
    /// This coordinate space is a normalized space like <see cref="LatLon"/>, such that:
    ///   - X is wrapped in the bounds [-0.5, 0.5] (with 0 in the center)
    ///   - Y is wrapped in the bounds [-0.5, 0.5] (with 0 in the center)
    /// </remarks>
    public readonly struct MercatorCoordinate : IEquatable<MercatorCoordinate>
    {
        /// <summary>
        /// The minimum latitude of the Mercator projection in degrees.
        /// </summary>
        /// <remarks>
        /// Approximately 85.0511287798 S
        /// </remarks>
        public const double MinimumLatitudeInDegrees = -85.0511287798;

        /// <summary>
        /// The maximum latitude of the Mercator projection in degrees.
        /// </summary>
        /// <remarks>
        /// Approximately 85.0511287798 N
        /// </remarks>
        public const double MaximumLatitudeInDegrees = 85.0511287798;

        /// <summary>
        /// The minimum latitude of the Mercator projection in radians.
        /// </summary>
        public const double MinimumLatitudeInRadians = -1.4844222297452172;

        /// <summary>
        /// The maximum latitude of the Mercator projection in radians.
        /// </summary>
        public const double MaximumLatitudeInRadians = 1.4844222297452172;

        /// <summary>
        /// The origin value for <see cref="MercatorCoordinate"/>.
        /// </summary>
        public static readonly MercatorCoordinate Origin = new MercatorCoordinate(0, 0);

        /// <summary>
        /// Initializes a new instance of the <see cref="MercatorCoordinate"/> struct.
        /// </summary>
        /// <param name="x">X value.</param>
        /// <param name="y">Y value.</param>
        public MercatorCoordinate(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// Gets the X coordinate in the mercator space.
        /// </summary>
        public double X { get; }

        /// <summary>
        /// Gets the Y coordinate in the mercator space.
        /// </summary>
        public double Y { get; }

        /// <summary>
        /// Converts the mercator coordinates to <see cref="LatLon"/>.
        /// </summary>
        /// <returns>A <see cref="LatLon"/> value based on the Mercator coordinates.</returns>
        public LatLon ToLatLon()
        {
            // Longitude is linear in X: X 0.25 gives 90°, and X 0.5 gives 180°.
            return new LatLon(MercatorToWgs84LatitudeInRadians(Y) * LatLon.RadiansToDegrees, 360 * X);
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The mercator coordinate to compare this instance to.</param>
        /// <returns>True if this instance is equal to the specified mercator coordinate.</returns>
        public bool Equals(MercatorCoordinate other)
        {
            // Exact floating comparison. Values that differ only by rounding are unequal, and a
            // NaN component never compares equal.
            return other.X == this.X && other.Y == this.Y;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is MercatorCoordinate && this.Equals((MercatorCoordinate)obj);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The multiplications may overflow; unchecked makes them wrap whatever the build
            // setting.
            unchecked
            {
                var hashCode = 1861411795;
                hashCode = hashCode * -1521134295 + this.X.GetHashCode();
                hashCode = hashCode * -1521134295 + this.Y.GetHashCode();
                return hashCode;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return $"{{X={this.X}, Y={this.Y}}}";
        }

        /// <summary>
        /// Checks if this mercator coordinate is equal to another one.
        /// </summary>
        /// <param name="left">The left side of the equality check.</param>
        /// <param name="right">The right side of the equality check.</param>
        /// <returns>True if the mercator coordinates are equal, false otherwise.</returns>
        public static bool operator ==(MercatorCoordinate left, MercatorCoordinate right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Checks if this mercator coordinate is not equal to another one.
        /// </summary>
        /// <param name="left">The left side of the equality check.</param>
        /// <param name="right">The right side of the equality check.</param>
        /// <returns>True if the mercator coordinates are not equal, false otherwise.</returns>
        public static bool operator !=(MercatorCoordinate left, MercatorCoordinate right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Wraps the mercator coordinate in the range [-0.5, 0.5].
        /// </summary>
        /// <returns>The wrapped mercator coordinate.</returns>
        public MercatorCoordinate Wrap()
        {
            // Only X is wrapped, since longitude repeats. Y is returned as given and can remain
            // outside [-0.5, 0.5].
            return new MercatorCoordinate(WrapLongitude(this.X), this.Y);
        }

        /// <summary>
        /// Performs a component-wise addition of two mercator coordinates.
        /// </summary>
        /// <param name="left">The left side of the addition.</param>
        /// <param name="right">The right side of the addition.</param>
        /// <returns>The result of the addition.</returns>
        public static MercatorCoordinate operator +(MercatorCoordinate left, MercatorCoordinate right)
        {
            return new MercatorCoordinate(left.X + right.X, left.Y + right.Y);
        }

        /// <summary>
        /// Performs a component-wise subtraction of two mercator coordinates.
        /// </summary>
        /// <param name="left">The left side of the subtraction.</param>
        /// <param name="right">The right side of the subtraction.</param>
        /// <returns>The result of the subtraction.</returns>
        public static MercatorCoordinate operator -(MercatorCoordinate left, MercatorCoordinate right)
        {
            return new MercatorCoordinate(left.X - right.X, left.Y - right.Y);
        }

        /// <summary>
        /// Performs a component-wise negation of a mercator coordinate.
        /// </summary>
        /// <param name="mercatorCoordinate">The mercator coordinate to negate.</param>
        /// <returns>The result of the negation.</returns>
        public static MercatorCoordinate operator -(MercatorCoordinate mercatorCoordinate)
        {
            return new MercatorCoordinate(-mercatorCoordinate.X, -mercatorCoordinate.Y);
        }

        /// <summary>
        /// Scales a mercator coordinate by the right operand.
        /// </summary>
        /// <param name="left">The mercator coordinate to scale.</param>
        /// <param name="right">How much to scale the mercator coordinate by.</param>
        /// <returns>The resulting mercator coordinate.</returns>
        public static MercatorCoordinate operator *(MercatorCoordinate left, double right)
        {
            return new MercatorCoordinate(left.X * right, left.Y * right);
        }

        /// <summary>
        /// Scales a mercator coordinate by the left operand.
        /// </summary>
        /// <param name="left">How much to scale the mercator coordinate by.</param>
        /// <param name="right">The mercator coordinate to scale.</param>
        /// <returns>The resulting mercator coordinate.</returns>
        public static MercatorCoordinate operator *(double left, MercatorCoordinate right)
        {
            return new MercatorCoordinate(left * right.X, left * right.Y);
        }

        /// <summary>
        /// Scales a mercator coordinate by an inverse (i.e. divides by the right operand).
        /// </summary>
        /// <param name="left">The mercator coordinate to scale.</param>
        /// <param name="right">How much to inversely scale the mercator coordinate by.</param>
        /// <returns>The resulting mercator coordinate.</returns>
        public static MercatorCoordinate operator /(MercatorCoordinate left, double right)
        {
            // Dividing by zero yields infinities or NaN rather than an exception, since this is
            // double arithmetic.
            var reciprocal = 1 / right;
            return new MercatorCoordinate(left.X * reciprocal, left.Y * reciprocal);
        }

        /// <summary>
        /// Wraps longitude between -0.5 and 0.5.
        /// </summary>
        /// <param name="x">The mercator coordinate's x coordinate.</param>
        /// <returns>A wrapped longitude value (between -0.5 and 0.5).</returns>
        public static double WrapLongitude(double x)
        {
            // In-range values pass through unchanged, which also keeps exactly +0.5 as +0.5
            // instead of mapping it to -0.5.
            if (x >= -0.5 && x <= 0.5)
            {
                return x;
            }

            // Shifts so the range starts at zero, keeps the fractional part, then shifts back,
            // giving a result in [-0.5, 0.5). Example: 0.7 gives 1.2 - 1 - 0.5 = -0.3, and -0.7
            // gives -0.2 + 1 - 0.5 = 0.3. NaN and infinite inputs give NaN.
            return (x + 0.5) - Math.Floor(x + 0.5) - 0.5;
        }

        /// <summary>
        /// Given a latitude in the Mercator coordinate space, converts to a latitude
        /// in <see cref="LatLon"/> space.
        /// </summary>
        /// <param name="mercatorLatitude">The mercator latitude to convert.</param>
        /// <returns>The equivalent latitude in radians.</returns>
        public static double MercatorToWgs84LatitudeInRadians(double mercatorLatitude)
        {
            // Inverse Mercator: Y 0 gives 0, and Y 0.5 gives 2·atan(e^π) - π/2 ≈ 1.4844 rad, which
            // is the MaximumLatitudeInRadians bound.
            return (2 * Math.Atan(Math.Exp(mercatorLatitude * LatLon.TwoPi))) - LatLon.HalfPi;
        }

        /// <summary>
        /// Calculates the distance from this mercator coordinate to another.
        /// </summary>
        /// <param name="first">The start coordinate.</param>
        /// <param name="second">The end coordinate.</param>
        /// <returns>The distance from this mercator coordinate to another.</returns>
        public static double Distance(
            in MercatorCoordinate first,
            in MercatorCoordinate second)
        {
            // Takes the square root of DistanceSq. Comparisons against a radius can use DistanceSq
            // directly and skip this.
            return Math.Sqrt(DistanceSq(first, second));
        }

        /// <summary>
        /// Calculates the squared distance from this mercator coordinate to another.
        /// </summary>
        /// <param name="first">The start coordinate.</param>
        /// <param name="second">The end coordinate.</param>
        /// <returns>The squared distance from this mercator coordinate to another.</returns>
        public static double DistanceSq(
            in MercatorCoordinate first,
            in MercatorCoordinate second)
        {
            var deltaX = first.X - second.X;
            var deltaY = first.Y - second.Y;
            // Plain planar distance with no wrapping: points at X 0.49 and -0.49 are 0.98 apart
            // here. This is why MercatorBoundingCircle also tests a mirrored center.
            return deltaX * deltaX + deltaY * deltaY;
        }
    }
}
