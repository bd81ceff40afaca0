using Microsoft.Geospatial.VectorMath;
using System;

/// <summary>
/// A 3D oriented box.
/// </summary>
internal struct OrientedBox : IEquatable<OrientedBox>
{
    /// <summary>
    /// All three axes are unit length and nearly perpendicular (the constructor checks this), so a
    /// dot product with an axis gives a local coordinate directly.
    /// </summary>
    private readonly Vector3D center;
    /// <summary>
    /// Only half the size is stored; GetSize doubles it, so a size of (2, 4, 6) is kept as (1, 2,
    /// 3).
    /// </summary>
    private readonly Vector3D halfSize;
    private readonly Vector3D axisX;
    private readonly Vector3D axisY;
    private readonly Vector3D axisZ;

    /// <summary>
    /// Creates a box.
    /// </summary>
    /// <param name="center">The center point of the box.</param>
    /// <param name="size">The box size; all components must be positive.</param>
    /// <param name="axisX">The box x-axis.</param>
    /// <param name="axisY">The box y-axis.</param>
    /// <param name="axisZ">The box z-axis; this axis should be normal to the x and y axes.</param>
    public OrientedBox(Vector3D center, Vector3D size, Vector3D axisX, Vector3D axisY, Vector3D axisZ)
    {
        // A zero or negative size on any axis is rejected, so every half extent is strictly
        // positive.
        if (size.X <= 0 || size.Y <= 0 || size.Z <= 0)
        {
            throw new ArgumentOutOfRangeException("size");
        }

        // Lengths must be within 1e-12 of 1, but the pairwise dot products only need to stay below
        // 1e-2, so slightly skewed axes are still accepted.
        if ((Math.Abs(axisX.LengthSq() - 1) > 1e-12) || (Math.Abs(axisY.LengthSq() - 1) > 1e-12) || (Math.Abs(axisZ.LengthSq() - 1) > 1e-12) ||
            (Math.Abs(axisX.Dot(axisY)) >= 1e-2) || (Math.Abs(axisX.Dot(axisZ)) >= 1e-2) || (Math.Abs(axisY.Dot(axisZ)) >= 1e-2))
        {
            // axes should be orthonormal or else intersection tests will not work.
            throw new ArgumentOutOfRangeException("axisX,axisY,axisZ");
        }

        this.center = center;
        halfSize = size / 2;
        this.axisX = axisX;
        this.axisY = axisY;
        this.axisZ = axisZ;
    }

    /// <summary>
    /// Gets the box center.
    /// </summary>
    public Vector3D GetCenter()
    {
        return center;
    }

    /// <summary>
    /// Gets the box size.
    /// </summary>
    public Vector3D GetSize()
    {
        return new Vector3D(GetHalfSize().X * 2, GetHalfSize().Y * 2, GetHalfSize().Z * 2);
    }

    /// <summary>
    /// Gets the half size of the box in local space.
    /// </summary>
    public Vector3D GetHalfSize()
    {
        return halfSize;
    }

    /// <summary>
    /// Gets the box x-axis.
    /// </summary>
    public Vector3D GetAxisX()
    {
        return axisX;
    }

    /// <summary>
    /// Gets the box y-axis.
    /// </summary>
    public Vector3D GetAxisY()
    {
        return axisY;
    }

    /// <summary>
    /// Gets the box z-axis.
    /// </summary>
    public Vector3D GetAxisZ()
    {
        return axisZ;
    }

    /// <summary>
    /// Checks if a point is contained in the box.
    /// </summary>
    /// <param name="point">The point to check.</param>
    /// <returns>Whether the point is inside the box.</returns>
    public bool Contains(Vector3D point)
    {
        // Projecting the offset onto each axis gives its local coordinates; the bounds are
        // inclusive, so points on a face count as inside.
        Vector3D p = point - GetCenter();
        return Math.Abs(Vector3D.Dot(GetAxisX(), p)) <= GetHalfSize().X &&
               Math.Abs(Vector3D.Dot(GetAxisY(), p)) <= GetHalfSize().Y &&
               Math.Abs(Vector3D.Dot(GetAxisZ(), p)) <= GetHalfSize().Z;
    }

    /// <summary>
    /// Gets the squared distance from the box to a given point.
    /// </summary>
    /// <param name="targetPoint">The target point to check the distance to.</param>
    /// <returns>The squared distance to the target point.</returns>
    public double SquaredDistanceTo(Vector3D targetPoint)
    {
        Vector3D p = targetPoint - GetCenter();
        // Each term is how far the point lies beyond a face along that axis, or 0 between the
        // faces. Example: half size X of 1 and local x of -4 give dx = 3.
        double dx = Math.Max(0, Math.Abs(Vector3D.Dot(GetAxisX(), p)) - GetHalfSize().X);
        double dy = Math.Max(0, Math.Abs(Vector3D.Dot(GetAxisY(), p)) - GetHalfSize().Y);
        double dz = Math.Max(0, Math.Abs(Vector3D.Dot(GetAxisZ(), p)) - GetHalfSize().Z);
        // A point inside or on the box gives 0.
        return dx * dx + dy * dy + dz * dz;
    }

    /// <summary>
    /// Gets the distance from the box to a given point.
    /// </summary>
    /// <param name="targetPoint">The target point to check the distance to.</param>
    /// <returns>The distance to the target point.</returns>
    public double DistanceTo(Vector3D targetPoint)
    {
        return Math.Sqrt(SquaredDistanceTo(targetPoint));
    }

    /// <summary>
    /// Gets the squared distance from the box to a given point.
    /// </summary>
    /// <param name="targetPoint">The target point to check the distance to.</param>
    /// <param name="nearestPoint">The nearest point in the box to the target point.</param>
    /// <returns>The squared distance to the target point.</returns>
    public double ClosestPointSquaredDistance(Vector3D targetPoint, out Vector3D nearestPoint)
    {
        Vector3D d = targetPoint - GetCenter();
        double dotX = Vector3D.Dot(GetAxisX(), d);
        double absX = Math.Abs(dotX);
        // Math.Sign gives 0 when the local coordinate is exactly 0; that axis then adds nothing,
        // which is the same as clamping to 0.
        int signX = Math.Sign(dotX);
        double dx = Math.Max(0, absX - GetHalfSize().X);
        double dotY = Vector3D.Dot(GetAxisY(), d);
        double absY = Math.Abs(dotY);
        int signY = Math.Sign(dotY);
        double dy = Math.Max(0, absY - GetHalfSize().Y);
        double dotZ = Vector3D.Dot(GetAxisZ(), d);
        double absZ = Math.Abs(dotZ);
        int signZ = Math.Sign(dotZ);
        double dz = Math.Max(0, absZ - GetHalfSize().Z);

        // Each local coordinate is clamped to its half extent, keeping its sign. Example: half
        // size (1, 2, 3) and local offset (4, -1, -5) give the local point (1, -1, -3) and a
        // squared distance of 9 + 0 + 4 = 13.
        nearestPoint = GetCenter() +
            GetAxisX() * Math.Min(absX, GetHalfSize().X) * signX +
            GetAxisY() * Math.Min(absY, GetHalfSize().Y) * signY +
            GetAxisZ() * Math.Min(absZ, GetHalfSize().Z) * signZ;

        return dx * dx + dy * dy + dz * dz;
    }

    /// <summary>
    /// Gets the distance from the box to a given point.
    /// </summary>
    /// <param name="targetPoint">The target point to check the distance to.</param>
    /// <param name="nearestPoint">The nearest point in the box to the target point.</param>
    /// <returns>The distance to the target point.</returns>
    public double ClosestPointDistance(Vector3D targetPoint, out Vector3D nearestPoint)
    {
        return Math.Sqrt(ClosestPointSquaredDistance(targetPoint, out nearestPoint));
    }

    /// <summary>
    /// Checks if a ray intersects the box.
    /// </summary>
    /// <param name="ray">The ray to check for an intersection.</param>
    /// <returns>Whether the ray intersects the box.</returns>
    public bool Intersects(Ray3D ray)
    {
        // A margin of 0 tests against the box's own extents.
        return TryIntersectWithin(ray, 0, out double _);
    }

    /// <summary>
    /// Checks if a ray intersects the box.
    /// </summary>
    /// <param name="ray">The ray to check for an intersection.</param>
    /// <param name="distance">The distance along the ray to the intersection if the ray does intersect the box.</param>
    /// <returns>Whether the ray intersects the box.</returns>
    public bool TryIntersect(Ray3D ray, out double distance)
    {
        return TryIntersectWithin(ray, 0, out distance);
    }

    /// <summary>
    /// Checks if a ray intersects the box, with the box extents enlarged by a margin.
    /// </summary>
    /// <param name="ray">The ray to check for an intersection.</param>
    /// <param name="maximumDistance">The margin added to the box half size on every axis.</param>
    /// <param name="distance">The distance along the ray to the intersection if the ray does intersect the box.</param>
    /// <returns>Whether the ray intersects the box.</returns>
    public bool TryIntersectWithin(Ray3D ray, double maximumDistance, out double distance)
    {
        // http://www.gamedev.net/page/resources/_/technical/game-programming/intersection-of-a-ray-and-an-obb-r2817
        double epsilon = 1E-06;
        Vector3D t1 = Vector3D.MaxValue;
        Vector3D t2 = Vector3D.MinValue;
        Vector3D[] axes = { GetAxisX(), GetAxisY(), GetAxisZ() };
        // The margin is added to every half extent, so the ray is tested against a box that is 2 *
        // maximumDistance larger on each axis.
        Vector3D extent = GetHalfSize() + maximumDistance;

        // This is a slab test. Each axis limits the ray to the interval of t between that axis's
        // two face planes.
        for (int i = 0; i < 3; ++i)
        {
            Vector3D axis = axes[i];
            double e = Vector3D.Dot(axis, GetCenter());
            double f = Vector3D.Dot(axis, ray.Direction);
            // The ray is almost parallel to this pair of faces. It then either stays between them
            // for every t, or never reaches them and cannot hit the box.
            if (Math.Abs(f) < epsilon)
            {
                double g = Vector3D.Dot(axis, ray.Origin);
                if ((g <= e + extent[i]) && (g >= e - extent[i]))
                {
                    // An unbounded interval, so this axis does not limit the intersection.
                    t1[i] = double.MinValue;
                    t2[i] = double.MaxValue;
                }
                else
                {
                    distance = 0;
                    return false;
                }
            }
            else
            {
                double k1 = Vector3D.Dot(axis, ray.Origin);
                double k2 = -e - extent[i];
                double k3 = -e + extent[i];
                // These are the t values where the ray reaches the planes at e + extent and e -
                // extent along the axis. Taking min and max puts the entry first whatever the sign
                // of f.
                double lowerPlane = (-k2 - k1) / f;
                double upperPlane = (-k3 - k1) / f;
                t1[i] = Math.Min(lowerPlane, upperPlane);
                t2[i] = Math.Max(lowerPlane, upperPlane);

                // The whole slab is behind the ray origin, so the ray cannot hit the box and the
                // loop stops early.
                if (t2[i] < 0)
                {
                    distance = 0;
                    return false;
                }
            }
        }

        // tmax is the latest entry over all slabs, and tmin is the earliest exit.
        double tmax = Math.Max(Math.Max(t1.X, t1.Y), t1.Z);
        double tmin = Math.Min(Math.Min(t2.X, t2.Y), t2.Z);
        // The ray is inside all three slabs at once only when the latest entry comes no later than
        // the earliest exit.
        bool result = tmax <= tmin;
        // A negative entry means the origin is already inside the (enlarged) box, so the distance
        // is reported as 0.
        distance = result ? Math.Max(0.0, tmax) : 0;
        return result;
    }

    /// <summary>
    /// Returns the string representation of the box.
    /// </summary>
    /// <returns>The string representation of the box.</returns>
    public override string ToString()
    {
        return string.Format("Center={0},Size={1},AxisX={2},AxisY={3},AxisZ={4}", GetCenter(), GetSize(), GetAxisX(), GetAxisY(), GetAxisZ());
    }

    /// <summary>
    /// Compares with another box for equality.
    /// </summary>
    /// <param name="other">The box to compare.</param>
    /// <returns>Whether the boxes are equal.</returns>
    public bool Equals(OrientedBox other)
    {
        // Components are compared exactly, with no tolerance, so boxes that differ only by
        // rounding are unequal.
        return GetCenter() == other.GetCenter() &&
            GetSize() == other.GetSize() &&
            GetAxisX() == other.GetAxisX() &&
            GetAxisY() == other.GetAxisY() &&
            GetAxisZ() == other.GetAxisZ();
    }

    /// <summary>
    /// Compares with an object for equality.
    /// </summary>
    /// <param name="obj">The box or Object to compare.</param>
    /// <returns>Whether the object is equal to the box.</returns>
    public override bool Equals(object obj)
    {
        if (obj is OrientedBox box)
        {
            return Equals(box);
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Gets the box hash code.
    /// </summary>
    /// <returns>The box hash code.</returns>
    public override int GetHashCode()
    {
        // XOR keeps equal boxes at equal hash codes. Boxes whose parts are swapped around can
        // still share a hash.
        return GetCenter().GetHashCode() ^ GetSize().GetHashCode() ^ GetAxisX().GetHashCode() ^ GetAxisY().GetHashCode() ^ GetAxisZ().GetHashCode();
    }

    /// <summary>
    /// Checks if two boxes are equal by value.
    /// </summary>
    /// <param name="a">The box to compare.</param>
    /// <param name="b">The other box to compare.</param>
    /// <returns>Whether the two boxes are equal by value.</returns>
    public static bool operator ==(OrientedBox a, OrientedBox b)
    {
        return a.Equals(b);
    }

    /// <summary>
    /// Checks if two boxes are not equal by value.
    /// </summary>
    /// <param name="a">The box to compare.</param>
    /// <param name="b">The other box to compare.</param>
    /// <returns>Whether the two boxes are not equal by value.</returns>
    public static bool operator !=(OrientedBox a, OrientedBox b)
    {
        return !(a == b);
    }
}
