using System;

/// <summary>
/// A ray in space as a point and a direction, in single precision.
/// </summary>
internal struct FloatRay : IEquatable<FloatRay>
{
    /// <summary>
    /// The point that defines the origin of the ray.
    /// </summary>
    public Vector3F Origin;
    
    /// <summary>
    /// The direction of the ray as a unit vector.
    /// </summary>
    public Vector3F Direction;

    /// <summary>
    /// Squared, this is 1e-28, which is still within float range, so directions shorter than 1e-14
    /// are rejected.
    /// </summary>
    private const float Precision = 1E-14F;

    /// <summary>
    /// Initializes a new instance of the <see cref="FloatRay" /> struct.
    /// </summary>
    /// <param name="origin">The origin of the ray.</param>
    /// <param name="direction">The direction of the ray.</param>
    public FloatRay(Vector3F origin, Vector3F direction)
    {
        this.Origin = origin;
        this.Direction = direction;
        float lenSqr = this.Direction.LengthSquared();
        if (lenSqr < Precision * Precision)
        {
            throw new ArgumentOutOfRangeException("direction");
        }

        // lenSqr is reused to hold the reciprocal of the length. Math.Sqrt works in double, and
        // the result is narrowed back to float before scaling, so Direction becomes unit length
        // within float rounding.
        lenSqr = (float)(1d / Math.Sqrt(lenSqr));

        this.Direction.X *= lenSqr;
        this.Direction.Y *= lenSqr;
        this.Direction.Z *= lenSqr;
    }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    /// <param name="ray">The ray to copy.</param>
    public FloatRay(FloatRay ray)
    {
        // The direction is copied as given, without being normalized again.
        this.Origin = ray.Origin;
        this.Direction = ray.Direction;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FloatRay" /> struct
    /// which represents the empty Ray.
    /// </summary>
    /// <param name="ignore">A Dummy value. Ignored.</param>
    private FloatRay(bool ignore)
    {
        // The flag only makes the signature distinct. The X axis keeps the empty ray's direction
        // at unit length.
        this.Origin = new Vector3F(0, 0, 0);
        this.Direction = new Vector3F(1, 0, 0);
    }

    /// <summary>Checks for overloaded equality operator.</summary>
    /// <param name="left">The first Ray.</param>
    /// <param name="right">The second Ray.</param>
    /// <returns>True if the rays are equal.</returns>
    public static bool operator ==(FloatRay left, FloatRay right)
    {
        return left.Origin == right.Origin && left.Direction == right.Direction;
    }

    /// <summary>Inequality operator for the Ray.</summary>
    /// <param name="left">The first Ray.</param>
    /// <param name="right">The second Ray.</param>
    /// <returns>True if the rays are not equal.</returns>
    public static bool operator !=(FloatRay left, FloatRay right)
    {
        return !(left == right);
    }

    public bool IsValid()
    {
        // Only NaN is rejected, so infinite components are still accepted.
        return !(float.IsNaN(this.Direction.X) ||
                    float.IsNaN(this.Direction.Y) ||
                    float.IsNaN(this.Direction.Z) ||
                    float.IsNaN(this.Origin.X) ||
                    float.IsNaN(this.Origin.Y) ||
                    float.IsNaN(this.Origin.Z));
    }

    public bool Equals(FloatRay ray)
    {
        return Origin.EqualsByRef(ref ray.Origin) && Direction.EqualsByRef(ref ray.Direction);
    }

    public bool EqualsByRef(ref FloatRay ray)
    {
        return Origin.EqualsByRef(ref ray.Origin) && Direction.EqualsByRef(ref ray.Direction);
    }

    public override bool Equals(Object obj)
    {
        if (obj is FloatRay)
        {
            // The unboxed value is copied into a local because EqualsByRef needs a variable to
            // pass by reference.
            FloatRay other = (FloatRay)obj;
            return EqualsByRef(ref other);
        }
        return false;
    }

    public override int GetHashCode()
    {
        return Origin.GetHashCode() ^ Direction.GetHashCode();
    }

    public override string ToString()
    {
        return string.Format("{{Origin={0},Direction={1}}}", Origin, Direction);
    }

    public static readonly FloatRay Empty = new FloatRay(true);
}
