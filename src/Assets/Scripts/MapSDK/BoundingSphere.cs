/// <summary>
/// Sphere value type holding a center and a radius that must be positive. The center and radius are
/// exposed only through getters. A sphere can be copied, or moved by a matrix that transforms only
/// its center. Value equality compares center and radius exactly.
/// </summary>
internal struct BoundingSphere : System.IEquatable<BoundingSphere>
{
    /// <summary>
    /// Not readonly; Transform passes it by ref, which C# does not allow for a readonly field
    /// outside a constructor.
    /// </summary>
    private Microsoft.Geospatial.VectorMath.Vector3D center;

    private readonly double radius;

    public static readonly BoundingSphere UnitSphere = new BoundingSphere(Microsoft.Geospatial.VectorMath.Vector3D.Zero, 1.0);

    public Microsoft.Geospatial.VectorMath.Vector3D GetCenter()
    {
        return center;
    }

    public double GetRadius()
    {
        return radius;
    }

    public BoundingSphere(Microsoft.Geospatial.VectorMath.Vector3D center, double radius)
    {
        // Zero and negative radii are rejected. A default-initialized struct still has radius 0,
        // since no constructor runs for it.
        if (radius <= 0.0)
        {
            throw new System.ArgumentOutOfRangeException("radius");
        }

        this.center = center;
        this.radius = radius;
    }

    public BoundingSphere(BoundingSphere other)
    {
        center = other.GetCenter();
        radius = other.GetRadius();
    }

    /// <summary>
    /// Only the center is transformed and the radius is kept, so a scaling matrix does not resize
    /// the sphere. The argument is a copy, so the caller's sphere is unchanged.
    /// </summary>
    public static BoundingSphere Transform(BoundingSphere sphere, Matrix4x42 transform)
    {
        return new BoundingSphere(Microsoft.Geospatial.VectorMath.Vector3D.Transform(ref sphere.center, ref transform), sphere.GetRadius());
    }

    /// <summary>
    /// Same result as Transform, with both arguments passed by ref instead of by value.
    /// </summary>
    public static BoundingSphere TransformByRef(ref BoundingSphere sphere, ref Matrix4x42 transform)
    {
        return new BoundingSphere(Microsoft.Geospatial.VectorMath.Vector3D.Transform(ref sphere.center, ref transform), sphere.GetRadius());
    }

    /// <summary>
    /// Center and radius are both compared exactly, with no tolerance.
    /// </summary>
    public static bool operator ==(BoundingSphere left, BoundingSphere right)
    {
        if (left.GetCenter() == right.GetCenter())
        {
            return left.GetRadius() == right.GetRadius();
        }

        return false;
    }

    public static bool operator !=(BoundingSphere left, BoundingSphere right)
    {
        if (left.GetCenter() == right.GetCenter())
        {
            return left.GetRadius() != right.GetRadius();
        }

        return true;
    }

    /// <summary>
    /// XOR of the two hashes; equal spheres give equal hashes, since Equals compares the same two
    /// values.
    /// </summary>
    public override int GetHashCode()
    {
        return GetCenter().GetHashCode() ^ GetRadius().GetHashCode();
    }

    public override bool Equals(object obj)
    {
        if (obj is BoundingSphere)
        {
            return Equals((BoundingSphere)obj);
        }

        return false;
    }

    public bool Equals(BoundingSphere other)
    {
        if (GetCenter().Equals(other.GetCenter()))
        {
            return GetRadius() == other.GetRadius();
        }

        return false;
    }

    public override string ToString()
    {
        return string.Format("{{Origin={0},Radius={1}}}", GetCenter(), GetRadius());
    }
}
