using System;
using System.Collections.Generic;

/// <summary>
/// A 2D oriented rectangle.
/// </summary>
internal struct OrientedRectangle : IEquatable<OrientedRectangle>
{
    private Vector2D center;
    private Vector2D size;
    /// <summary>
    /// The angle is fed to Math.Cos and Math.Sin, so it is in radians. It is never normalized, so 0
    /// and 2π give the same shape but compare unequal.
    /// </summary>
    private double angle;

    /// <summary>
    /// Creates a rectangle.
    /// </summary>
    /// <param name="center">The center point of the rectangle.</param>
    /// <param name="size">The rectangle size.</param>
    /// <param name="angle">The rectangle angle.</param>
    public OrientedRectangle(Vector2D center, Vector2D size, double angle = 0)
    {
        this.center = center;
        this.size = size;
        this.angle = angle;
    }

    /// <summary>
    /// Creates a rectangle.
    /// </summary>
    /// <param name="centerX">The center point x coordinate.</param>
    /// <param name="centerY">The center point y coordinate.</param>
    /// <param name="width">The rectangle width.</param>
    /// <param name="height">The rectangle height.</param>
    /// <param name="angle">The rectangle angle.</param>
    public OrientedRectangle(double centerX, double centerY, double width, double height, double angle = 0)
        : this(new Vector2D(centerX, centerY), new Vector2D(width, height), angle)
    {
    }

    /// <summary>
    /// Tries to fit a rectangle to the points.
    /// </summary>
    /// <param name="points">A list of points.</param>
    /// <param name="centerSpan">The span value used for the placement search.</param>
    /// <param name="rectangle">The fitted rectangle.</param>
    /// <returns>Whether a rectangle was found.</returns>
    public static bool TryFit(IList<Vector2D> points, float centerSpan, out OrientedRectangle rectangle)
    {
        // The single span is passed as a one-element array together with a one-element array
        // holding 1; the third result is discarded.
        var result = LabelLayout.FindPlacement(points, new[] { centerSpan }, new float[] { 1 }, out _);
        if (result.HasValue)
        {
            rectangle = result.Value;
            return true;
        }
        else
        {
            // On failure the rectangle is the default value, with zero center, size and angle.
            rectangle = default;
            return false;
        }
    }

    /// <summary>
    /// Gets the rectangle center.
    /// </summary>
    public Vector2D GetCenter()
    {
        return center;
    }

    /// <summary>
    /// Gets the rectangle size.
    /// </summary>
    public Vector2D GetSize()
    {
        return size;
    }

    /// <summary>
    /// Gets the rectangle angle.
    /// </summary>
    public double GetAngle()
    {
        return angle;
    }

    /// <summary>
    /// Gets the four corners of the rectangle, rotated by the rectangle angle.
    /// </summary>
    /// <param name="p1">The corner at negative x and positive y offset.</param>
    /// <param name="p2">The corner at positive x and positive y offset.</param>
    /// <param name="p3">The corner at positive x and negative y offset.</param>
    /// <param name="p4">The corner at negative x and negative y offset.</param>
    public void GetCorners(out Vector2D p1, out Vector2D p2, out Vector2D p3, out Vector2D p4)
    {
        // The size is the full extent; corners are offset by half of it on each side.
        var px = GetSize().X / 2;
        var py = GetSize().Y / 2;
        var c = Math.Cos(GetAngle());
        var s = Math.Sin(GetAngle());
        var center = GetCenter();
        // Each local offset (x, y) is rotated as (c*x - s*y, s*x + c*y). Example: center (0, 0),
        // size (4, 2), angle π/2 give p1 = (-1, -2) and p2 = (-1, 2).
        p1 = new Vector2D(center.X + (c * -px) - (s * py), center.Y + (s * -px) + (c * py));
        p2 = new Vector2D(center.X + (c * px) - (s * py), center.Y + (s * px) + (c * py));
        p3 = new Vector2D(center.X + (c * px) - (s * -py), center.Y + (s * px) + (c * -py));
        // The corners p1 through p4 follow one another around the outline, so consecutive pairs
        // form the edges.
        p4 = new Vector2D(center.X + (c * -px) - (s * -py), center.Y + (s * -px) + (c * -py));
    }

    /// <summary>
    /// Returns the string representation of the rectangle.
    /// </summary>
    /// <returns>The string representation of the rectangle.</returns>
    public override string ToString()
    {
        return string.Format("Center={0},Width={1},{2},Angle={3}", GetCenter(), GetSize().X, GetSize().Y, GetAngle());
    }

    /// <summary>
    /// Compares the rectangle with another rectangle for equality.
    /// </summary>
    /// <param name="other">The rectangle to compare.</param>
    /// <returns>Whether the rectangles are equal.</returns>
    public bool Equals(OrientedRectangle other)
    {
        // Exact comparison of center, size and angle, with no tolerance.
        return GetCenter() == other.GetCenter() && GetSize() == other.GetSize() && GetAngle() == other.GetAngle();
    }

    /// <summary>
    /// Compares the rectangle with an object for equality.
    /// </summary>
    /// <param name="obj">The rectangle or Object to compare.</param>
    /// <returns>Whether the object is equal to the rectangle.</returns>
    public override bool Equals(object obj)
    {
        if (obj is OrientedRectangle rectangle)
        {
            return Equals(rectangle);
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Gets the rectangle hash code.
    /// </summary>
    /// <returns>The rectangle hash code.</returns>
    public override int GetHashCode()
    {
        return GetCenter().GetHashCode() ^ GetSize().GetHashCode() ^ GetAngle().GetHashCode();
    }

    /// <summary>
    /// Checks if two rectangles are equal by value.
    /// </summary>
    /// <param name="a">The rectangle to compare.</param>
    /// <param name="b">The other rectangle to compare.</param>
    /// <returns>Whether the two rectangles are equal by value.</returns>
    public static bool operator ==(OrientedRectangle a, OrientedRectangle b)
    {
        return a.Equals(b);
    }

    /// <summary>
    /// Checks if two rectangles are not equal by value.
    /// </summary>
    /// <param name="a">The rectangle to compare.</param>
    /// <param name="b">The other rectangle to compare.</param>
    /// <returns>Whether the two rectangles are not equal by value.</returns>
    public static bool operator !=(OrientedRectangle a, OrientedRectangle b)
    {
        return !(a == b);
    }
}
