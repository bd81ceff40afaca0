using System;

/// <summary>
/// Represents a two-point bounding box with single precision coordinates.
/// </summary>
internal struct BoundingBoxF : IEquatable<BoundingBoxF>
{
    /// <summary>
    /// Gets the minimum point that represents the box.
    /// </summary>
    public Vector2F Min { get; }

    /// <summary>
    /// Gets the maximum point that represents the box.
    /// </summary>
    public Vector2F Max { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="BoundingBoxF" /> structure.
    /// </summary>
    /// <param name="minX">The X coordinate of the first corner.</param>
    /// <param name="minY">The Y coordinate of the first corner.</param>
    /// <param name="maxX">The X coordinate of the second corner.</param>
    /// <param name="maxY">The Y coordinate of the second corner.</param>
    public BoundingBoxF(float minX, float minY, float maxX, float maxY)
    {
        // Corners are sorted per axis, so Min never exceeds Max whatever the argument order. For
        // example, (3, 1, 0, 5) gives Min (0,1) and Max (3,5).
        Min = new Vector2F(Math.Min(minX, maxX), Math.Min(minY, maxY));
        Max = new Vector2F(Math.Max(minX, maxX), Math.Max(minY, maxY));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BoundingBoxF" /> structure.
    /// </summary>
    /// <param name="point">A point that represents both corners of the box.</param>
    public BoundingBoxF(Vector2F point)
    {
        // This makes a degenerate box of zero width and height that still contains the point under
        // the inclusive ContainsPoint.
        Min = point;
        Max = point;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BoundingBoxF" /> structure.
    /// </summary>
    /// <param name="first">A point that represents one corner of the box.</param>
    /// <param name="second">A point that represents the opposite corner of the box.</param>
    public BoundingBoxF(Vector2F first, Vector2F second)
    {
        // The corners are sorted per axis like the four-float constructor, so either diagonal pair
        // of corners gives the same box.
        Min = new Vector2F(Math.Min(first.X, second.X), Math.Min(first.Y, second.Y));
        Max = new Vector2F(Math.Max(first.X, second.X), Math.Max(first.Y, second.Y));
    }

    /// <summary>
    /// Copy a box.
    /// </summary>
    /// <param name="box">The box to copy.</param>
    public BoundingBoxF(BoundingBoxF box)
    {
        Min = box.Min;
        Max = box.Max;
    }

    /// <summary>
    /// Gets the minimum X coordinate of the box.
    /// </summary>
    public float MinX => Min.X;

    /// <summary>
    /// Gets the minimum Y coordinate of the box.
    /// </summary>
    public float MinY => Min.Y;

    /// <summary>
    /// Gets the maximum X coordinate of the box.
    /// </summary>
    public float MaxX => Max.X;

    /// <summary>
    /// Gets the maximum Y coordinate of the box.
    /// </summary>
    public float MaxY => Max.Y;

    /// <summary>
    /// Gets the width of the box along X.
    /// </summary>
    public float Width => Max.X - Min.X;

    /// <summary>
    /// Gets the height of the box along Y.
    /// </summary>
    public float Height => Max.Y - Min.Y;

    /// <summary>
    /// Implements the operator ==.
    /// </summary>
    /// <param name="a">The a.</param>
    /// <param name="b">The b.</param>
    /// <returns>
    /// The result of the operator.
    /// </returns>
    public static bool operator ==(BoundingBoxF a, BoundingBoxF b)
    {
        // Both corners are compared with the Vector2F equality operator; no tolerance is applied
        // here.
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
    public static bool operator !=(BoundingBoxF a, BoundingBoxF b)
    {
        // This is kept as the exact negation of == so the two operators never disagree.
        return a.Min != b.Min || a.Max != b.Max;
    }

    /// <summary>
    /// Gets the center of this <see cref="BoundingBoxF"/>.
    /// </summary>
    /// <returns>The center point.</returns>
    public Vector2F Center() => new Vector2F((Min.X + Max.X) / 2f, (Min.Y + Max.Y) / 2f);

    /// <summary>
    /// Determines if a point is inside this box.
    /// </summary>
    /// <remarks>
    /// The point is considered inside the box if the point matches one of the edges of the box.
    /// </remarks>
    /// <param name="point">The point.</param>
    /// <returns>If the point is inside the box.</returns>
    public bool ContainsPoint(Vector2F point)
    {
        // All four edges are inclusive, so a point on the border counts as inside.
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
    public bool ContainsBox(BoundingBoxF box)
    {
        // The test is inclusive, so a box always contains itself.
        return
            (Min.X <= box.Min.X) && (Max.X >= box.Max.X) &&
            (Min.Y <= box.Min.Y) && (Max.Y >= box.Max.Y);
    }

    /// <summary>
    /// Determines if another box overlaps this <see cref="BoundingBoxF"/>.
    /// </summary>
    /// <remarks>
    /// Boxes that only share an edge are not considered to overlap.
    /// </remarks>
    /// <param name="box">The box.</param>
    /// <returns>If the boxes overlap.</returns>
    public bool Intersects(BoundingBoxF box)
    {
        // The comparisons are strict, so boxes that only touch along an edge or at a corner do not
        // intersect. A zero-size box lying on this box's border does not intersect it either.
        return
            (Min.X < box.Max.X) && (Max.X > box.Min.X) &&
            (Min.Y < box.Max.Y) && (Max.Y > box.Min.Y);
    }

    /// <summary>
    /// Returns a box that is the union of this box and a second box.
    /// </summary>
    /// <param name="other">The other box to union with this box.</param>
    /// <returns>The union of the two boxes.</returns>
    public BoundingBoxF Union(BoundingBoxF other)
    {
        // Union takes per-axis extremes, so the result contains both inputs; union with itself
        // returns an equal box.
        float minX = Math.Min(Min.X, other.Min.X);
        float minY = Math.Min(Min.Y, other.Min.Y);
        float maxX = Math.Max(Max.X, other.Max.X);
        float maxY = Math.Max(Max.Y, other.Max.Y);

        return new BoundingBoxF(minX, minY, maxX, maxY);
    }

    /// <summary>
    /// Creates a box inflated by a radius around this box.
    /// </summary>
    /// <param name="radius">The radius.</param>
    /// <returns>The inflated box.</returns>
    public BoundingBoxF Inflate(float radius)
    {
        // The same radius is applied on both axes; a negative radius shrinks the box.
        var xy = new Vector2F(radius, radius);
        return InflateByPoint(xy);
    }

    /// <summary>
    /// Creates a box inflated by a separate amount along each axis around this box.
    /// </summary>
    /// <param name="xy">The xy.</param>
    /// <returns>The inflated box.</returns>
    public BoundingBoxF InflateByPoint(Vector2F xy)
    {
        // The constructor re-sorts the corners, so over-shrinking flips the box instead of leaving
        // Min above Max. For example, 0..2 inflated by -3 gives corners 3 and -1, which become
        // -1..3.
        var minPoint = Min.Minus(xy);
        var maxPoint = Max.Plus(xy);
        return new BoundingBoxF(minPoint, maxPoint);
    }

    /// <summary>
    /// Scales a box.
    /// </summary>
    /// <remarks>
    /// Provides no scale if the incoming scale is "1,1".
    /// </remarks>
    /// <param name="scale">The scale factor.</param>
    /// <returns>The scaled box.</returns>
    public BoundingBoxF Scale(Vector2F scale)
    {
        // The identity scale returns this box untouched. A negative factor mirrors the corners,
        // which the constructor re-sorts. For example, (1,2)-(3,4) scaled by (-1,1) gives
        // (-3,2)-(-1,4).
        if (scale.X != 1f || scale.Y != 1f)
        {
            var minPoint = Vector2F.Multiply(Min, scale);
            var maxPoint = Vector2F.Multiply(Max, scale);
            return new BoundingBoxF(minPoint, maxPoint);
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
    public BoundingBoxF Translate(Vector2F translation)
    {
        // Translation keeps the corner order, so the constructor's sort leaves them as they are.
        var minPoint = Min.Plus(translation);
        var maxPoint = Max.Plus(translation);
        return new BoundingBoxF(minPoint, maxPoint);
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
        return Max.Equals(Vector2F.Zero) && Min.Equals(Vector2F.Zero);
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
    /// </returns>
    public override int GetHashCode()
    {
        // Both corner hashes are combined with XOR, so any box whose Min equals Max hashes to
        // zero.
        return Min.GetHashCode() ^ Max.GetHashCode();
    }

    /// <summary>
    /// Indicates whether this instance and a specified object are equal.
    /// </summary>
    /// <remarks>
    /// The code will return false if obj is null or is not an instance of <see cref="BoundingBoxF" />.
    /// </remarks>
    /// <param name="obj">Another object to compare to.</param>
    /// <returns>
    /// true if obj and this instance are the same type and represent the same value; otherwise, false.
    /// </returns>
    public override bool Equals(object obj)
    {
        // The type test also returns false for null, because a null reference is never a
        // BoundingBoxF.
        if (!(obj is BoundingBoxF))
        {
            return false;
        }

        var other = (BoundingBoxF)obj;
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
    public bool Equals(BoundingBoxF other)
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
        // The doubled braces are escapes, so the output is "{Min=...,Max=...}" with literal
        // braces.
        return string.Format("{{Min={0},Max={1}}}", Min, Max);
    }
}
