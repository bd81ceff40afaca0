using System;
using System.Collections.Generic;

/// <summary>
/// Represents a two-point bounding box.
/// </summary>
internal struct BoundingBox2D : IEquatable<BoundingBox2D>
{
    /// <summary>
    /// Gets the minimum point that represents the box.
    /// </summary>
    public Vector2D Min { get; }

    /// <summary>
    /// Gets the maximum point that represents the box.
    /// </summary>
    public Vector2D Max { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="BoundingBox2D" /> structure.
    /// </summary>
    /// <param name="minX">The X coordinate of the first corner.</param>
    /// <param name="minY">The Y coordinate of the first corner.</param>
    /// <param name="maxX">The X coordinate of the second corner.</param>
    /// <param name="maxY">The Y coordinate of the second corner.</param>
    public BoundingBox2D(double minX, double minY, double maxX, double maxY)
    {
        // Corners are sorted per axis, so Min never exceeds Max. For example, (5, 2, 1, 8) gives
        // Min (1,2) and Max (5,8).
        Min = new Vector2D(Math.Min(minX, maxX), Math.Min(minY, maxY));
        Max = new Vector2D(Math.Max(minX, maxX), Math.Max(minY, maxY));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BoundingBox2D" /> structure.
    /// </summary>
    /// <param name="point">A point that represents both corners of the box.</param>
    public BoundingBox2D(Vector2D point)
    {
        // This makes a zero-size box that still contains the point under the inclusive
        // ContainsPoint.
        Min = point;
        Max = point;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BoundingBox2D" /> structure.
    /// </summary>
    /// <param name="first">A point that represents one corner of the box.</param>
    /// <param name="second">A point that represents the opposite corner of the box.</param>
    public BoundingBox2D(Vector2D first, Vector2D second)
    {
        // The corners are sorted per axis, so either diagonal pair of corners builds the same box.
        Min = new Vector2D(Math.Min(first.X, second.X), Math.Min(first.Y, second.Y));
        Max = new Vector2D(Math.Max(first.X, second.X), Math.Max(first.Y, second.Y));
    }

    /// <summary>
    /// Copy a box.
    /// </summary>
    /// <param name="box">The box to copy.</param>
    public BoundingBox2D(BoundingBox2D box)
    {
        Min = box.Min;
        Max = box.Max;
    }

    /// <summary>
    /// Creates a two-point box from a points collection and a radius.
    /// </summary>
    /// <param name="points">The points to use.</param>
    /// <param name="radius">The radius to attempt to encompass.</param>
    /// <param name="box">The box.</param>
    /// <returns>If successful; else, false.</returns>
    public static bool TryCreate(IList<Vector2D> points, float radius, out BoundingBox2D box)
    {
        // FindFixedRect is given a one-element radius array and a one-element array holding 1.0;
        // its count output is not used.
        BoundingBox2D? value = LabelLayout.FindFixedRect(points, new[] { radius }, new[] { 1.0f }, out int c);
        if (value != null)
        {
            box = value.Value;
            return true;
        }

        // On failure the box is the default, with both corners at zero.
        box = default(BoundingBox2D);
        return false;
    }

    /// <summary>
    /// Gets the minimum X coordinate of the box.
    /// </summary>
    public double MinX => Min.X;

    /// <summary>
    /// Gets the minimum Y coordinate of the box.
    /// </summary>
    public double MinY => Min.Y;

    /// <summary>
    /// Gets the maximum X coordinate of the box.
    /// </summary>
    public double MaxX => Max.X;

    /// <summary>
    /// Gets the maximum Y coordinate of the box.
    /// </summary>
    public double MaxY => Max.Y;

    /// <summary>
    /// Gets the width of the box along X.
    /// </summary>
    public double Width => Max.X - Min.X;

    /// <summary>
    /// Gets the height of the box along Y.
    /// </summary>
    public double Height => Max.Y - Min.Y;

    /// <summary>
    /// Implements the operator ==.
    /// </summary>
    /// <param name="a">The a.</param>
    /// <param name="b">The b.</param>
    /// <returns>
    /// The result of the operator.
    /// </returns>
    public static bool operator ==(BoundingBox2D a, BoundingBox2D b)
    {
        // Both corners are compared with the Vector2D equality operator, with no tolerance.
        return a.Min == b.Min && a.Max == b.Max;
    }

    /// <summary>
    /// Implements the operator !=.
    /// </summary>
    /// <param name="a">The a.</param>
    /// <param name="b">The b.</param>
    /// <returns>
    /// The result of the operator.
    /// </returns>
    public static bool operator !=(BoundingBox2D a, BoundingBox2D b)
    {
        // This is kept as the exact negation of == so the operators agree.
        return a.Min != b.Min || a.Max != b.Max;
    }

    /// <summary>
    /// Gets the center of this <see cref="BoundingBox2D"/>.
    /// </summary>
    /// <returns>The center point.</returns>
    public Vector2D Center() => new Vector2D((Min.X + Max.X) / 2.0, (Min.Y + Max.Y) / 2.0);

    /// <summary>
    /// Determines if a point is inside this box.
    /// </summary>
    /// <remarks>
    /// The point is considered inside the box if the point matches one of the edges of the box.
    /// </remarks>
    /// <param name="point">The point.</param>
    /// <returns>If the point is inside the box.</returns>
    public bool ContainsPoint(Vector2D point)
    {
        // The edges are inclusive, so a point on the border counts as inside.
        return
            (point.X >= Min.X) && (point.X <= Max.X) &&
            (point.Y >= Min.Y) && (point.Y <= Max.Y);
    }

    /// <summary>
    /// Determines if a box is fully contained in this box.
    /// </summary>
    /// <remarks>
    /// The box is considered contained if it matches one of the edges of this box.
    /// </remarks>
    /// <param name="box">The box.</param>
    /// <returns>If the box is contained.</returns>
    public bool ContainsBox(BoundingBox2D box)
    {
        // The test is inclusive, so a box always contains itself.
        return
            (Min.X <= box.Min.X) && (Max.X >= box.Max.X) &&
            (Min.Y <= box.Min.Y) && (Max.Y >= box.Max.Y);
    }

    /// <summary>
    /// Determines if another box overlaps this <see cref="BoundingBox2D"/>.
    /// </summary>
    /// <remarks>
    /// Boxes that only share an edge are not considered to overlap.
    /// </remarks>
    /// <param name="box">The box.</param>
    /// <returns>If the boxes overlap.</returns>
    public bool Intersects(BoundingBox2D box)
    {
        // The comparisons are strict, so boxes sharing only an edge or corner do not intersect.
        return
            (Min.X < box.Max.X) && (Max.X > box.Min.X) &&
            (Min.Y < box.Max.Y) && (Max.Y > box.Min.Y);
    }

    /// <summary>
    /// Returns a box that is the union of this box and a second box.
    /// </summary>
    /// <param name="other">The other box to union with this box.</param>
    /// <returns>The union of the two boxes.</returns>
    public BoundingBox2D Union(BoundingBox2D other)
    {
        // Union takes per-axis extremes, so the result contains both inputs.
        double minX = Math.Min(Min.X, other.Min.X);
        double minY = Math.Min(Min.Y, other.Min.Y);
        double maxX = Math.Max(Max.X, other.Max.X);
        double maxY = Math.Max(Max.Y, other.Max.Y);

        return new BoundingBox2D(minX, minY, maxX, maxY);
    }

    /// <summary>
    /// Creates a box inflated by a radius around this box.
    /// </summary>
    /// <param name="radius">The radius.</param>
    /// <returns>The inflated box.</returns>
    public BoundingBox2D Inflate(double radius)
    {
        // The same radius is used on both axes; a negative value shrinks the box.
        var xy = new Vector2D(radius, radius);
        return InflateByPoint(xy);
    }

    /// <summary>
    /// Creates a box inflated by a separate amount along each axis around this box.
    /// </summary>
    /// <param name="xy">The xy.</param>
    /// <returns>The inflated box.</returns>
    public BoundingBox2D InflateByPoint(Vector2D xy)
    {
        // The constructor re-sorts the corners, so over-shrinking flips the box. For example, 0..2
        // inflated by -3 becomes -1..3.
        var minPoint = Min.Minus(xy);
        var maxPoint = Max.Plus(xy);
        return new BoundingBox2D(minPoint, maxPoint);
    }

    /// <summary>
    /// Scales a box.
    /// </summary>
    /// <remarks>
    /// Provides no scale if the incoming scale is "1,1".
    /// </remarks>
    /// <param name="scale">The scale factor.</param>
    /// <returns>The scaled box.</returns>
    public BoundingBox2D Scale(Vector2D scale)
    {
        // The identity scale returns this box as it is. Negative factors mirror the corners, which
        // are then re-sorted. For example, (1,2)-(3,4) scaled by (-1,1) gives (-3,2)-(-1,4).
        if (scale.X != 1.0 || scale.Y != 1.0)
        {
            var minPoint = Vector2D.Multiply(Min, scale);
            var maxPoint = Vector2D.Multiply(Max, scale);
            return new BoundingBox2D(minPoint, maxPoint);
        }
        else
        {
            return this;
        }
    }

    /// <summary>
    /// Translates a box.
    /// </summary>
    /// <param name="translation">The translation.</param>
    /// <returns>The translated box.</returns>
    public BoundingBox2D Translate(Vector2D translation)
    {
        // Translation keeps the corner order, so the sort in the constructor leaves them
        // unchanged.
        var minPoint = Min.Plus(translation);
        var maxPoint = Max.Plus(translation);
        return new BoundingBox2D(minPoint, maxPoint);
    }

    /// <summary>
    /// Gets if the box has all of its coordinates set to 0.
    /// </summary>
    /// <remarks>
    /// Even if a box has its min and max points set to 0 it may not be "empty" because it may logically be used
    /// to represent the extents of a point set where a single point is located at 0,0 and
    /// the point is the only point in the collection.
    /// </remarks>
    [Obsolete("A box whose minimum and maximums are zero may be the extents of a 0,0 point and not actually empty.")]
    public bool IsZeroPoint()
    {
        return Max.Equals(Vector2D.Zero) && Min.Equals(Vector2D.Zero);
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
    /// </returns>
    public override int GetHashCode()
    {
        // The corner hashes are combined with XOR, so a box with Min equal to Max hashes to zero.
        return Min.GetHashCode() ^ Max.GetHashCode();
    }

    /// <summary>
    /// Indicates whether this instance and a specified object are equal.
    /// </summary>
    /// <remarks>
    /// The code will return false if obj is null or is not an instance of <see cref="BoundingBox2D" />.
    /// </remarks>
    /// <param name="obj">Another object to compare to.</param>
    /// <returns>
    /// true if obj and this instance are the same type and represent the same value; otherwise, false.
    /// </returns>
    public override bool Equals(object obj)
    {
        // The type test also rejects null.
        if (!(obj is BoundingBox2D))
        {
            return false;
        }

        var other = (BoundingBox2D)obj;
        // This delegates to == so all equality paths agree.
        return this == other;
    }

    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    /// <param name="other">An object to compare with this object.</param>
    /// <returns>
    /// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
    /// </returns>
    public bool Equals(BoundingBox2D other)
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
        // The doubled braces emit literal braces around the output.
        return string.Format("{{Min={0},Max={1}}}", Min, Max);
    }
}
