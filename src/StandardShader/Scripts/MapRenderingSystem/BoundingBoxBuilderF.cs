using System;
using System.Collections.Generic;

/// <summary>
/// Represents a class that can build two-point bounding boxes with single precision coordinates.
/// </summary>
internal class BoundingBoxBuilderF
{
    /// <summary>
    /// The point components to use to create the box.
    /// </summary>
    private Vector2F min = Vector2F.MaxValue, max = Vector2F.MinValue;

    /// <summary>
    /// Initializes a new instance of the <see cref="BoundingBoxBuilderF" /> class.
    /// </summary>
    public BoundingBoxBuilderF()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BoundingBoxBuilderF" /> class.
    /// </summary>
    /// <param name="points">The points to use to initialize this builder.</param>
    public BoundingBoxBuilderF(IEnumerable<Vector2F> points)
    {
        // A null sequence throws, and an empty one leaves the builder empty.
        if (points == null)
        {
            throw new ArgumentNullException(nameof(points));
        }

        foreach (var point in points)
        {
            ExpandToInclude(point);
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BoundingBoxBuilderF" /> class.
    /// </summary>
    /// <param name="box">The box to use to initialize this builder.</param>
    public BoundingBoxBuilderF(BoundingBoxF box)
    {
        // After this the builder spans exactly the box's extents.
        ExpandToIncludeBox(box);
    }

    /// <summary>
    /// Gets the minimum point of the builder.
    /// </summary>
    public Vector2F Min => min;

    /// <summary>
    /// Gets the maximum point of the builder.
    /// </summary>
    public Vector2F Max => max;

    /// <summary>
    /// Gets a value indicating whether this instance is empty.
    /// </summary>
    public bool IsEmpty
        => min.X > max.X || min.Y > max.Y;

    /// <summary>
    /// Adds a point to the builder for the calculation of the extents box.
    /// </summary>
    /// <param name="point">The point to add.</param>
    public void ExpandToInclude(Vector2F point)
    {
        // The extents start inverted at MaxValue and MinValue. Separate ifs let the first point
        // set both min and max, which ends the empty state.
        if (point.X > max.X)
        {
            max.X = point.X;
        }

        if (point.X < min.X)
        {
            min.X = point.X;
        }

        if (point.Y > max.Y)
        {
            max.Y = point.Y;
        }

        if (point.Y < min.Y)
        {
            min.Y = point.Y;
        }
    }

    /// <summary>
    /// Adds a point to the builder for the calculation of the extents box.
    /// </summary>
    /// <param name="x">Adds an X component as a point.</param>
    /// <param name="y">Adds a Y component as a point.</param>
    public void ExpandToIncludeXY(float x, float y)
    {
        // This uses the same independent checks as ExpandToInclude, without building a Vector2F.
        if (x > max.X)
        {
            max.X = x;
        }

        if (x < min.X)
        {
            min.X = x;
        }

        if (y > max.Y)
        {
            max.Y = y;
        }

        if (y < min.Y)
        {
            min.Y = y;
        }
    }

    /// <summary>
    /// Adds points to the builder for the calculation of the extents box.
    /// </summary>
    /// <param name="points">The points to add.</param>
    public void ExpandToIncludePoints(IEnumerable<Vector2F> points)
    {
        // A null sequence throws, and an empty one changes nothing.
        if (points == null)
        {
            throw new ArgumentNullException(nameof(points));
        }

        foreach (var point in points)
        {
            ExpandToInclude(point);
        }
    }

    /// <summary>
    /// Adds boxes to the builder for the calculation of the extents box.
    /// </summary>
    /// <param name="boxes">The boxes to add.</param>
    public void ExpandToIncludeBoxes(IEnumerable<BoundingBoxF> boxes)
    {
        // A null sequence throws, and an empty one changes nothing.
        if (boxes == null)
        {
            throw new ArgumentNullException(nameof(boxes));
        }

        foreach (BoundingBoxF boxesItem in boxes)
        {
            ExpandToIncludeBox(boxesItem);
        }
    }

    /// <summary>
    /// Adds a box to the builder for the calculation of the extents box.
    /// </summary>
    /// <param name="box">The box to add.</param>
    public void ExpandToIncludeBox(BoundingBoxF box)
    {
        // The two corners suffice because BoundingBoxF keeps Min no greater than Max.
        ExpandToInclude(box.Min);
        ExpandToInclude(box.Max);
    }

    /// <summary>
    /// Offsets the min and max of the builder by the distance.
    /// </summary>
    /// <param name="d">The distance to move the min and max.</param>
    public void Inflate(float d)
    {
        // A negative d shrinks the extents. Passing zero size makes IsEmpty true and ToBox throw.
        min -= d;
        max += d;
    }

    /// <summary>
    /// Offsets the min and max of the builder by the distance.
    /// </summary>
    /// <param name="d">The distance to move the min and max distance.</param>
    public void InflateByPoint(Vector2F d)
    {
        min -= d;
        max += d;
    }

    /// <summary>
    /// Creates a box out of the data contained in this builder.
    /// </summary>
    /// <returns>The box built.</returns>
    public BoundingBoxF ToBox()
    {
        // This keeps the inverted starting extents from becoming a box.
        if (IsEmpty)
        {
            throw new InvalidOperationException("Cannot create an empty box");
        }

        return new BoundingBoxF(min, max);
    }

    /// <summary>
    /// Returns a <see cref="string" /> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="string" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
        return string.Format("{{Min={0},Max={1}}}", min, max);
    }
}
