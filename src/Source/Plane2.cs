using System;
using System.Collections.Generic;
using Microsoft.Geospatial.VectorMath;

/// <summary>
/// A plane in Cartesian space, defined by the equation Ax + By + Cz = D.
/// </summary>
internal struct Plane2 : IEquatable<Plane2>
{
    private const float Precision = 1E-6F;
    private readonly float a;
    private readonly float b;
    private readonly float c;
    private readonly float d;

    /// <summary>
    /// Contructs a new plane given the coefficient values.
    /// </summary>
    /// <param name="a"> Plane coefficient A.</param>
    /// <param name="b"> Plane coefficient B.</param>
    /// <param name="c"> Plane coefficient C.</param>
    /// <param name="d"> Plane coefficient D.</param>
    public Plane2(float a, float b, float c, float d)
    {
        if (a == 0 && b == 0 && c == 0)
        {
            throw new ArgumentException("Plane coefficients must not all equal 0");
        }

        this.a = a;
        this.b = b;
        this.c = c;
        this.d = d;
    }

    /// <summary>
    /// Gets the plane's coefficient A.
    /// </summary>
    /// <value>
    /// Plane coefficient A.
    /// </value>
    public float A
    {
        get { return this.a; }
    }

    /// <summary>
    /// Gets the plane's coefficient B.
    /// </summary>
    /// <value>
    /// Plane coefficient B.
    /// </value>
    public float B
    {
        get { return this.b; }
    }

    /// <summary>
    /// Gets the plane's coefficient C.
    /// </summary>
    /// <value>
    /// Plane coefficient C.
    /// </value>
    public float C
    {
        get { return this.c; }
    }

    /// <summary>
    /// Gets the plane's coefficient D.
    /// </summary>
    /// <value>
    /// Plane coefficient D.
    /// </value>
    public float D
    {
        get { return this.d; }
    }

    /// <summary>
    /// Gets a <see cref="Vector3F"/> value formed from the coefficients.
    /// </summary>
    /// <value>A tuple of the plane's coefficients.</value>
    public Vector3F Normal
    {
        get { return new Vector3F(this.A, this.B, this.C); }
    }

    /// <summary>
    /// Constructs a plane from a point on the plane and a normal.
    /// </summary>
    /// <param name="point">A point on the plane.</param>
    /// <param name="normal">Plane normal vector.</param>
    public static Plane2 FromPointAndNormal(Vector3F point, Vector3F normal)
    {
        normal.NormalizeInPlace();
        return new Plane2(normal.X, normal.Y, normal.Z, Vector3F.DotByRef(ref normal, ref point));
    }

    /// <summary>
    /// Constructs a plane from three points using the right-hand rule.
    /// </summary>
    /// <param name="a"> The first point.</param>
    /// <param name="b"> The second point.</param>
    /// <param name="c"> The third point.</param>
    /// <returns> A new plane </returns>
    public static Plane2 FromThreePoints(Vector3F a, Vector3F b, Vector3F c, bool clockwise = true)
    {
        Vector3F v1 = Vector3F.SubtractByRef(ref c, ref b);
        Vector3F v2 = Vector3F.SubtractByRef(ref b, ref a);
        Vector3F normal = Vector3F.CrossByRef(ref v1, ref v2);

        if (!clockwise)
        {
            normal = normal * -1;
        }
        normal.NormalizeInPlace();
        return new Plane2(normal.X, normal.Y, normal.Z, Vector3F.DotByRef(ref normal, ref a));
    }

    /// <summary>
    /// Tries to fit a plane to a set of points using the ordinary least squares method. Fails if the set is coplanar.
    /// </summary>
    /// <param name="points">A set of points which may be coplanar.</param>
    /// <param name="result">The plane itself</param>
    /// <returns>Whether or not the set is coplanar.</returns>
    public static bool TryFit(IEnumerable<Vector3F> points, out Plane2 result)
    {
        if (points == null) { throw new ArgumentNullException("points"); }

        Vector3F mean = new Vector3F();
        int count = 0;

        //accumulate one pass through data to compute the sums of x, y, z, and the number of points
        List<Vector3F> list = new List<Vector3F>();
        foreach (Vector3F point in points)
        {
            list.Add(point);
            mean += point;
            count++;
        }

        if (count < 3)
        {
            result = default(Plane2);
            return false;
        }

        mean /= count;  //mean is the centroid of the point set

        //subtract the centroid from each point in an attempt to place the centroid on the origin
        for (int i = 0; i < list.Count; ++i)
        {
            list[i] -= mean;
        }

        float Sxx = 0f;
        float Syy = 0f;
        float Sxy = 0f;
        float Sxz = 0f;
        float Syz = 0f;
        float Sx = 0f;
        float Sy = 0f;
        float Sz = 0f;

        //Accumulate sums.
        foreach (Vector3F point in list)
        {
            Vector3F normalizable = point;
            Sxx += normalizable.X * normalizable.X;
            Syy += normalizable.Y * normalizable.Y;
            Sxy += normalizable.X * normalizable.Y;
            Sxz += normalizable.X * normalizable.Z;
            Syz += normalizable.Y * normalizable.Z;
            Sx += normalizable.X;
            Sy += normalizable.Y;
            Sz += normalizable.Z;
        }

        //Set up linear system to solve the least squares method.
        Matrix4x42 M = new Matrix4x42(
            Sxx, Sxy, -Sx, 0d,
            Sxy, Syy, -Sy, 0d,
            -Sx, -Sy, count, 0d,
            0d, 0d, 0d, 1d);

        Matrix4x42 Minv = Matrix4x42.Invert(M);
        if (Minv == Matrix4x42.Zero)
        {
            result = default(Plane2); // No plane can be fit
            return false;
        }

        Vector3F Mb = new Vector3F(new Vector3D(-Sxz, -Syz, Sz) * Minv);

        //Solve the system of equations
        float length = new Vector3F(Mb.X, Mb.Y, 1f).Length();

        float a = Mb.X / length;
        float b = Mb.Y / length;
        float c = 1f / length;
        float d = Mb.Z / length + a * mean.X + b * mean.Y + c * mean.Z;

        result = new Plane2(a, b, c, d);

        return true;
    }

    /// <summary>
    /// Averages the dot products of a set of points with a given vector.
    /// </summary>
    /// <param name="points">A set of points. Must not be empty.</param>
    /// <param name="origin">The vector to take the dot products with.</param>
    /// <returns>The average dot product.</returns>
    public static float AverageDistance(IEnumerable<Vector3F> points, Vector3F origin)
    {
        if (points == null) { throw new ArgumentNullException("points"); }

        float sum = 0f;
        int count = 0;
        foreach (Vector3F point in points)
        {
            sum += Vector3F.Dot(point, origin);
            count++;
        }

        if (count == 0)
        {
            throw new ArgumentException("Argument cannot be empty", "points");
        }

        sum /= count;

        return sum;
    }

    /// <summary>
    /// Intersects 3 planes to get a point.
    /// </summary>
    /// <param name="a">The first plane.</param>
    /// <param name="b">The second plane.</param>
    /// <param name="c">The third plane.</param>
    /// <param name="result">The intersection point.</param>
    /// <returns>True if the intersection succeeded, false otherwise (parallel planes).</returns>
    public static bool TryIntersectPlanes(Plane2 a, Plane2 b, Plane2 c, out Vector3F result)
    {
        Vector3F aNormal = a.Normal;
        Vector3F bNormal = b.Normal;
        Vector3F cNormal = c.Normal;

        float determinant = Vector3F.Dot(Vector3F.CrossByRef(ref aNormal, ref bNormal), cNormal);

        if (Math.Abs(determinant) < Precision)
        {
            result = Vector3F.Unset;
            return false;
        }

        //Cramer's rule
        Vector3F ray = a.D * Vector3F.CrossByRef(ref bNormal, ref cNormal) + b.D * Vector3F.CrossByRef(ref cNormal, ref aNormal) + c.D * Vector3F.CrossByRef(ref aNormal, ref bNormal);
        result = Vector3F.Scale(ray, 1.0f / determinant);
        return true;
    }

    /// <summary>
    /// Intersects two planes to create a ray along the line where the two planes meet.
    /// </summary>
    /// <param name="a">The first plane to intersect</param>
    /// <param name="b">The second plane to intersect</param>
    /// <param name="result">The intersection between the two planes</param>
    /// <returns>true if the intersection succeeded, false if there was no intersection</returns>
    public static bool TryIntersectLine(Plane2 a, Plane2 b, out FloatRay result)
    {
        Vector3F aNormal = a.Normal;
        Vector3F bNormal = b.Normal;

        Vector3F intersectionDirection = Vector3F.CrossByRef(ref aNormal, ref bNormal);

        // There is no Intersection of the planes
        if (intersectionDirection.WithinTolerance(Vector3F.Unset, Precision))
        {
            result = FloatRay.Empty;
            return false;
        }

        Vector3F intersectionPoint;
        TryIntersectPlanes(Plane2.FromPointAndNormal(Vector3F.Unset, intersectionDirection), a, b, out intersectionPoint);
        result = new FloatRay(intersectionPoint, intersectionDirection);
        return true;
    }

    /// <summary>
    /// Equality operator overload.  Checks if planes are identical.
    /// </summary>
    /// <param name="a">First plane to check.</param>
    /// <param name="b">Second plane to check.</param>
    /// <returns>Whether the two planes are the same.</returns>
    public static bool operator ==(Plane2 a, Plane2 b)
    {
        return a.A == b.A && a.B == b.B && a.C == b.C && a.D == b.D;
    }

    /// <summary>
    /// Inequality operator overload.  Checks if planes are not identical.
    /// </summary>
    /// <param name="a">First plane to check.</param>
    /// <param name="b">Second plane to check.</param>
    /// <returns>Whether the two planes are not the same.</returns>
    public static bool operator !=(Plane2 a, Plane2 b)
    {
        return !(a == b);
    }

    /// <summary>
    /// Checks whether the plane is equal to another.
    /// </summary>
    /// <param name="other">Another plane to compare.</param>
    /// <returns>Whether the planes describe the same plane.</returns>
    public bool Equals(Plane2 other)
    {
        return this == other;
    }

    /// <summary>
    /// Checks whether the plane is equal to an object.
    /// </summary>
    /// <param name="obj">An object to compare.</param>
    /// <returns>Whether the plane is a plane and the planes describe the same plane.</returns>
    public override bool Equals(object obj)
    {
        return obj is Plane2 && Equals((Plane2)obj);
    }

    /// <summary>
    /// Generates a hash code for a plane.
    /// </summary>
    /// <returns>A hash code based on the coefficient values.</returns>
    public override int GetHashCode()
    {
        return this.A.GetHashCode() ^ this.B.GetHashCode() ^ this.C.GetHashCode() ^ this.D.GetHashCode();
    }

    /// <summary>
    /// Converts a plane to a human-readable string.
    /// </summary>
    /// <returns>A human-readable string representation of the plane.</returns>
    public override string ToString()
    {
        return string.Format("{{A={0},B={1},C={2},D={3}}}", this.A, this.B, this.C, this.D);
    }

    /// <summary>
    /// Shortest signed distance from plane to a point, accounting for positive normal orientation.
    /// </summary>
    /// <param name="p">The point.</param>
    /// <returns>The distance from <paramref name="p"/> to the plane.</returns>
    public float DistanceTo(Vector3F p)
    {
        return GeometryHelpers.FloatPlaneSignedDistance(this, p);
    }

    /// <summary>
    /// Projects a point to the nearest point on a plane's surface.  A point on a plane
    /// will be projected to itself.
    /// </summary>
    /// <param name="point">A point.</param>
    /// <returns>The projected point.</returns>
    public Vector3F ProjectPoint(Vector3F point)
    {
        return GeometryHelpers.ProjectPointOntoFloatPlane(this, point);
    }
}
