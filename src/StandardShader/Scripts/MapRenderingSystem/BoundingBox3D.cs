using System;
using Microsoft.Geospatial.VectorMath;

/// <summary>
/// Represents a two-point bounding box.
/// </summary>
internal struct BoundingBox3D : IEquatable<BoundingBox3D>
{
    /// <summary>
    /// The minimum point of the box.
    /// </summary>
    private readonly Vector3D min;

    /// <summary>
    /// The maximum point of the box.
    /// </summary>
    private readonly Vector3D max;

    /// <summary>
    /// Gets the minimum point that represents the box.
    /// </summary>
    public Vector3D Min => min;

    /// <summary>
    /// Gets the maximum point that represents the box.
    /// </summary>
    public Vector3D Max => max;

    /// <summary>
    /// Gets the longest axis.
    /// </summary>
    /// <returns>The axis along which the box is longest.</returns>
    public Axis GetLongestAxis()
    {
        // X wins only when it is strictly longest. Ties go to the later axis, so sizes (2,2,1)
        // give Y and (1,1,1) give Z.
        Vector3D size = Max - Min;
        if (size.X > size.Y && size.X > size.Z)
        {
            return Axis.X;
        }
        else if (size.Y > size.Z)
        {
            return Axis.Y;
        }
        else
        {
            return Axis.Z;
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BoundingBox3D" /> structure.
    /// </summary>
    /// <param name="point">A point that represents both corners of the box.</param>
    public BoundingBox3D(Vector3D point)
    {
        // This makes a zero-size box at the point.
        min = point;
        max = point;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BoundingBox3D" /> structure.
    /// </summary>
    /// <param name="min">A point that represents one corner of the box.</param>
    /// <param name="max">A point that represents the opposite corner of the box.</param>
    public BoundingBox3D(Vector3D min, Vector3D max)
    {
        // Despite the parameter names, the corners are sorted per axis, so swapped arguments still
        // give Min no greater than Max.
        this.min = new Vector3D(Math.Min(min.X, max.X), Math.Min(min.Y, max.Y), Math.Min(min.Z, max.Z));
        this.max = new Vector3D(Math.Max(min.X, max.X), Math.Max(min.Y, max.Y), Math.Max(min.Z, max.Z));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BoundingBox3D" /> structure.
    /// </summary>
    /// <param name="minX">The minimum x.</param>
    /// <param name="minY">The minimum y.</param>
    /// <param name="minZ">The minimum z.</param>
    /// <param name="maxX">The maximum x.</param>
    /// <param name="maxY">The maximum y.</param>
    /// <param name="maxZ">The maximum z.</param>
    public BoundingBox3D(double minX, double minY, double minZ, double maxX, double maxY, double maxZ)
    {
        // Each axis is sorted independently, like the two-point constructor.
        min = new Vector3D(Math.Min(minX, maxX), Math.Min(minY, maxY), Math.Min(minZ, maxZ));
        max = new Vector3D(Math.Max(minX, maxX), Math.Max(minY, maxY), Math.Max(minZ, maxZ));
    }

    /// <summary>
    /// Implements the operator == (Equality).
    /// </summary>
    /// <param name="a">The first value to compare.</param>
    /// <param name="b">The second value to compare.</param>
    /// <returns>
    /// <c>true</c> if a and b are equal; else, <c>false</c>.
    /// </returns>
    public static bool operator ==(BoundingBox3D a, BoundingBox3D b)
    {
        // Both corners are compared with the Vector3D equality operator, without tolerance.
        return a.Min == b.Min && a.Max == b.Max;
    }

    /// <summary>
    /// Implements the operator != (Inequality).
    /// </summary>
    /// <param name="a">The first value to compare.</param>
    /// <param name="b">The second value to compare.</param>
    /// <returns>
    /// <c>true</c> if a and b are not equal; else, <c>false</c>.
    /// </returns>
    public static bool operator !=(BoundingBox3D a, BoundingBox3D b)
    {
        return a.Min != b.Min || a.Max != b.Max;
    }

    /// <summary>
    /// Gets the center of this <see cref="BoundingBox3D" />.
    /// </summary>
    /// <returns>The center point.</returns>
    public Vector3D Center() => new Vector3D((Min.X + Max.X) / 2, (Min.Y + Max.Y) / 2, (Min.Z + Max.Z) / 2);

    /// <summary>
    /// Determines if a point is inside this box.
    /// </summary>
    /// <param name="point">The point.</param>
    /// <returns>If the point is inside the box.</returns>
    public bool ContainsPoint(Vector3D point)
    {
        // The test is inclusive on every face, so points on the surface count as inside.
        return
            (point.X >= Min.X) && (point.X <= Max.X) &&
            (point.Y >= Min.Y) && (point.Y <= Max.Y) &&
            (point.Z >= Min.Z) && (point.Z <= Max.Z);
    }

    /// <summary>
    /// Determines if a box is fully contained in this box.
    /// </summary>
    /// <param name="box">The box.</param>
    /// <returns>If the box is contained.</returns>
    public bool ContainsBox(BoundingBox3D box)
    {
        // The test is inclusive, so a box always contains itself.
        return
            (Min.X <= box.Min.X) && (Max.X >= box.Max.X) &&
            (Min.Y <= box.Min.Y) && (Max.Y >= box.Max.Y) &&
            (Min.Z <= box.Min.Z) && (Max.Z >= box.Max.Z);
    }

    /// <summary>
    /// Determines if another box overlaps this <see cref="BoundingBox3D"/>.
    /// </summary>
    /// <param name="box">The box.</param>
    /// <returns>If the boxes overlap.</returns>
    public bool Intersects(BoundingBox3D box)
    {
        // The comparisons are strict, so boxes that only touch on a face, edge or corner do not
        // intersect.
        return
            (Min.X < box.Max.X) && (Max.X > box.Min.X) &&
            (Min.Y < box.Max.Y) && (Max.Y > box.Min.Y) &&
            (Min.Z < box.Max.Z) && (Max.Z > box.Min.Z);
    }

    /// <summary>
    /// Gets the distance from the center of the box.
    /// </summary>
    /// <param name="point">The point.</param>
    /// <returns>the distance</returns>
    public double DistanceFromCenter(Vector3D point)
    {
        // The center is taken as Min plus half the size on each axis.
        Vector3D center = new Vector3D(this.Min.X + ((this.Max.X - this.Min.X) / 2), this.Min.Y + ((this.Max.Y - this.Min.Y) / 2), this.Min.Z + ((this.Max.Z - this.Min.Z) / 2));
        return Vector3D.Distance(ref center, ref point);
    }

    /// <summary>
    /// Gets the squared distance from the center of the box.
    /// </summary>
    /// <param name="point">The point.</param>
    /// <returns>the distance squared</returns>
    public double DistanceSqFromCenter(Vector3D point)
    {
        Vector3D center = new Vector3D(this.Min.X + ((this.Max.X - this.Min.X) / 2), this.Min.Y + ((this.Max.Y - this.Min.Y) / 2), this.Min.Z + ((this.Max.Z - this.Min.Z) / 2));
        // This skips the square root but orders points the same as DistanceFromCenter, which suits
        // comparisons.
        return Vector3D.DistanceSq(ref center, ref point);
    }

    /// <summary>
    /// Gets the surface area.
    /// </summary>
    /// <returns>the box area</returns>
    public double SurfaceArea()
    {
        Vector3D size = (this.Max - this.Min);
        // This computes 2(xy + xz + yz). For example, size (1,2,3) gives 2 × (2 + 3 + 6) = 22, and
        // a flat or point box can give 0.
        return (2 * ((size.X * size.Y) + (size.X * size.Z) + (size.Y * size.Z)));
    }

    /// <summary>
    /// Gets if the box has all of its coordinates set to 0.
    /// </summary>
    [Obsolete("A box whose minimum and maximums are zero may be the extents of a 0,0,0 point and not actually empty.")]
    public bool IsZeroPoint()
    {
        return Max.Equals(Vector3D.Zero) && Min.Equals(Vector3D.Zero);
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
    /// </returns>
    public override int GetHashCode()
    {
        // The corner hashes are combined with XOR, so a point box hashes to zero.
        return Min.GetHashCode() ^ Max.GetHashCode();
    }

    /// <summary>
    /// Indicates whether this instance and a specified object are equal.
    /// </summary>
    /// <param name="obj">Another object to compare to.</param>
    /// <returns>
    /// true if obj and this instance are the same type and represent the same value; otherwise, false.
    /// </returns>
    public override bool Equals(object obj)
    {
        // The type test also returns false for null.
        if (!(obj is BoundingBox3D))
        {
            return false;
        }

        var other = (BoundingBox3D)obj;
        // This delegates to == so every equality path gives the same answer.
        return this == other;
    }

    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    /// <param name="other">An object to compare with this object.</param>
    /// <returns>
    /// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
    /// </returns>
    public bool Equals(BoundingBox3D other)
    {
        return this == other;
    }

    /// <summary>
    /// Returns a <see cref="string" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="string" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
        return string.Format("{{Min={0},Max={1}}}", Min, Max);
    }
}
