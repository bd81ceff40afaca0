using System;

namespace Microsoft.Geospatial.VectorMath
{
    /// <summary>
    /// A ray in three dimensions, made up of an origin and a direction.
    /// </summary>
    public struct Ray3D : IEquatable<Ray3D>
    {
        /// <summary>
        /// The point that defines the origin of the ray.
        /// </summary>
        public Vector3D Origin;

        /// <summary>
        /// The direction of the ray as a unit vector.
        /// </summary>
        public Vector3D Direction;

        /// <summary>
        /// A magic number that represents something very close to zero.
        /// </summary>
        private const double PRECISION = 1e-14;

        /// <summary>
        /// Initializes a new instance of the <see cref="Ray3D" /> struct.
        /// </summary>
        /// <param name="origin">The origin of the ray.</param>
        /// <param name="direction">The direction of the ray.</param>
        public Ray3D(Vector3D origin, Vector3D direction)
        {
            this.Origin = origin;
            this.Direction = direction;
            // Compare the squared length with the squared threshold, which avoids a square root on
            // the rejection path. Any direction shorter than 1e-14, including the zero vector,
            // throws.
            double k = this.Direction.LengthSq();
            if (k < PRECISION * PRECISION)
            {
                throw new ArgumentOutOfRangeException("direction");
            }

            // k becomes the reciprocal of the length, so scaling each component makes Direction
            // unit length. For (3, 0, 4) the squared length is 25, k is 0.2 and the direction
            // becomes (0.6, 0, 0.8). The origin is kept as given.
            k = 1.0 / Math.Sqrt(k);

            this.Direction.X *= k;
            this.Direction.Y *= k;
            this.Direction.Z *= k;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="ray">The ray to copy.</param>
        public Ray3D(Ray3D ray)
        {
            // Fields are copied as they are, with no second normalization or length check.
            this.Origin = ray.Origin;
            this.Direction = ray.Direction;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Ray3D" /> struct
        /// which represents the empty Ray.
        /// </summary>
        /// <param name="ignore">A Dummy value. Ignored.</param>
        private Ray3D(bool ignore)
        {
            // The flag only gives this constructor its own signature, and its value is never read.
            // Direction is the X axis so the empty ray still has a unit direction.
            this.Origin = new Vector3D(0, 0, 0);
            this.Direction = new Vector3D(1, 0, 0);
        }

        /// <summary>Singleton term for an empty or null ray.</summary>
        public static readonly Ray3D Empty = new Ray3D(true);

        /// <summary>Finds the point on the ray at a distance along the ray.</summary>
        /// <param name="distanceAlongRay">The distance along the ray.</param>
        /// <returns>The point at that distance along the ray.</returns>
        public Vector3D GetPoint(double distanceAlongRay)
        {
            // The argument is a multiple of Direction, which the normalizing constructor leaves at
            // unit length, so it is in the same units as the coordinates. Negative values give
            // points behind the origin.
            return this.Origin + (this.Direction * distanceAlongRay);
        }

        /// <summary>Equality operator for the Ray.</summary>
        /// <param name="left">The first Ray.</param>
        /// <param name="right">The second Ray.</param>
        /// <returns>True if the rays are equal.</returns>
        public static bool operator ==(Ray3D left, Ray3D right)
        {
            return left.Origin == right.Origin && left.Direction == right.Direction;
        }

        /// <summary>Inequality operator for the Ray.</summary>
        /// <param name="left">The first Ray.</param>
        /// <param name="right">The second Ray.</param>
        /// <returns>True if the rays are not equal.</returns>
        public static bool operator !=(Ray3D left, Ray3D right)
        {
            return !(left == right);
        }

        /// <summary>Tests whether no component of the ray is NaN.</summary>
        /// <returns>True if the ray has no NaN components.</returns>
        public bool IsValid()
        {
            // Only NaN is rejected, so infinite components still count as valid.
            return !double.IsNaN(this.Direction.X) && !double.IsNaN(this.Direction.Y) && !double.IsNaN(this.Direction.Z) &&
                   !double.IsNaN(this.Origin.X) && !double.IsNaN(this.Origin.Y) && !double.IsNaN(this.Origin.Z);
        }

        /// <summary>
        /// Checks whether the <see cref="Ray3D"/> is equivalent to another, considering possible floating point error.
        /// </summary>
        /// <param name="ray">Another <see cref="Ray3D"/> to be compared.</param>
        /// <returns>Whether the <see cref="Ray3D"/>s are equal.</returns>
        public bool Equals(Ray3D ray)
        {
            return this.Origin.Equals(ref ray.Origin) && this.Direction.Equals(ref ray.Direction);
        }

        /// <summary>
        /// Checks whether the <see cref="Ray3D"/> is equivalent to another, considering possible floating point error.
        /// </summary>
        /// <param name="ray">Another <see cref="Ray3D"/> to be compared.</param>
        /// <returns>Whether the <see cref="Ray3D"/>s are equal.</returns>
        public bool Equals(ref Ray3D ray)
        {
            return this.Origin.Equals(ref ray.Origin) && this.Direction.Equals(ref ray.Direction);
        }

        /// <summary>
        /// Checks whether the <see cref="Ray3D"/> is equivalent to an object, considering possible floating point error.
        /// </summary>
        /// <param name="obj">An object to be compared.</param>
        /// <returns>Whether the <see cref="Ray3D"/> is and <see cref="object"/> of type <see cref="Ray3D"/> and are equal</returns>
        public override bool Equals(Object obj)
        {
            // An object of any other type, or null, is never equal.
            return obj is Ray3D? Equals((Ray3D)obj) : false;
        }

        /// <summary>
        /// Generates a hash code for a <see cref="Ray3D"/>.
        /// </summary>
        /// <returns>Returns a hash code based on the X,Y,Z values</returns>
        public override int GetHashCode()
        {
            return Origin.GetHashCode() ^ Direction.GetHashCode();
        }

        /// <summary>
        /// Converts a <see cref="Ray3D"/> to a human-readable string.
        /// </summary>
        /// <returns>A human-readable string representation of the <see cref="Ray3D"/>.</returns>
        public override string ToString()
        {
            return string.Format("{{Origin={0},Direction={1}}}", Origin, Direction);
        }
    }
}
