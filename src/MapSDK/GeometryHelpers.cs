/// <summary>
/// Static geometry routines for 3D rays, planes, triangles, boxes and spheres, and for 2D segments,
/// triangles and polygon rings. The main chain is for polygons: Triangulate copies a ring, reverses
/// it when IsClockwise says so, and hands it to EarClipTriangulate. EarClipTriangulate tests each
/// candidate ear with SegmentsIntersect (which uses AreCollinear) and IsOnSameSideOfEdge.
/// GetProjectionInterval feeds the separating-axis test in TriangleIntersectsBox. The 2D triangle
/// tests come in double and float pairs with the same logic, and no method keeps state between
/// calls.
/// </summary>
internal static class GeometryHelpers {

    /// <summary>
    /// The barycentric range [0, 1] widened by 0.001 on each side, the slack RayIntersectsTriangle
    /// allows so points slightly past an edge still count.
    /// </summary>
    private const double BarycentricMin = -0.001;
    private const double BarycentricMax = 1.001;

    /// <summary>
    /// Solves for the barycentric weights u, v and the ray parameter with cross and dot products,
    /// with no plane equation. On a hit, hitPoint is Origin + distance * Direction, so distance is
    /// in units of Direction's length. On a miss, hitPoint is zero.
    /// </summary>
    public static bool RayIntersectsTriangle(Microsoft.Geospatial.VectorMath.Ray3D ray, Microsoft.Geospatial.VectorMath.Vector3D v0, Microsoft.Geospatial.VectorMath.Vector3D v1, Microsoft.Geospatial.VectorMath.Vector3D v2, out Microsoft.Geospatial.VectorMath.Vector3D hitPoint)
    {
        Microsoft.Geospatial.VectorMath.Vector3D edge1 = new Microsoft.Geospatial.VectorMath.Vector3D(v1.X - v0.X, v1.Y - v0.Y, v1.Z - v0.Z);
        Microsoft.Geospatial.VectorMath.Vector3D edge2 = new Microsoft.Geospatial.VectorMath.Vector3D(v2.X - v0.X, v2.Y - v0.Y, v2.Z - v0.Z);
        // pvec = Direction x edge2; its dot with edge1 is the determinant of the 3x3 system.
        Microsoft.Geospatial.VectorMath.Vector3D pvec = new Microsoft.Geospatial.VectorMath.Vector3D(ray.Direction.Y * edge2.Z - ray.Direction.Z * edge2.Y, ray.Direction.Z * edge2.X - ray.Direction.X * edge2.Z, ray.Direction.X * edge2.Y - ray.Direction.Y * edge2.X);
        double determinant = edge1.X * pvec.X + edge1.Y * pvec.Y + edge1.Z * pvec.Z;
        // An exactly zero determinant means the ray runs parallel to the triangle's plane or the
        // triangle is degenerate; near-zero values are not rejected.
        if (determinant == 0.0)
        {
            hitPoint = Microsoft.Geospatial.VectorMath.Vector3D.Zero;
            return false;
        }

        double inverseDeterminant = 1.0 / determinant;
        Microsoft.Geospatial.VectorMath.Vector3D tvec = new Microsoft.Geospatial.VectorMath.Vector3D(ray.Origin.X - v0.X, ray.Origin.Y - v0.Y, ray.Origin.Z - v0.Z);
        double u = (tvec.X * pvec.X + tvec.Y * pvec.Y + tvec.Z * pvec.Z) * inverseDeterminant;
        // u is the weight of v1; a value outside [-0.001, 1.001] means the point is off the
        // triangle.
        if (u < -0.001 || u > 1.001)
        {
            hitPoint = Microsoft.Geospatial.VectorMath.Vector3D.Zero;
            return false;
        }

        Microsoft.Geospatial.VectorMath.Vector3D qvec = new Microsoft.Geospatial.VectorMath.Vector3D(tvec.Y * edge1.Z - tvec.Z * edge1.Y, tvec.Z * edge1.X - tvec.X * edge1.Z, tvec.X * edge1.Y - tvec.Y * edge1.X);
        double v = (ray.Direction.X * qvec.X + ray.Direction.Y * qvec.Y + ray.Direction.Z * qvec.Z) * inverseDeterminant;
        // v is the weight of v2; u + v above 1.001 puts the point past the edge v1-v2.
        if (v < -0.001 || u + v > 1.001)
        {
            hitPoint = Microsoft.Geospatial.VectorMath.Vector3D.Zero;
            return false;
        }

        double distance = (edge2.X * qvec.X + edge2.Y * qvec.Y + edge2.Z * qvec.Z) * inverseDeterminant;
        // Intersections slightly behind the origin, down to -0.001, still count, so a ray starting
        // on the surface can hit it.
        if (distance < -0.001)
        {
            hitPoint = Microsoft.Geospatial.VectorMath.Vector3D.Zero;
            return false;
        }

        hitPoint = new Microsoft.Geospatial.VectorMath.Vector3D(ray.Origin.X + distance * ray.Direction.X, ray.Origin.Y + distance * ray.Direction.Y, ray.Origin.Z + distance * ray.Direction.Z);
        return true;
    }


    /// <summary>
    /// Separating-axis test over 13 axes: the three box axes, the triangle normal, and the nine
    /// cross products of a triangle edge with a box axis. Returns false at the first axis where the
    /// projected intervals of box and triangle do not overlap. Returns true when no axis separates
    /// them; touching intervals count as overlap.
    /// </summary>
    public static bool TriangleIntersectsBox(BoundingBox3D box, Microsoft.Geospatial.VectorMath.Vector3D v0, Microsoft.Geospatial.VectorMath.Vector3D v1, Microsoft.Geospatial.VectorMath.Vector3D v2)
    {
        double triangleMin;
        double triangleMax;
        // The unit axes X, Y, Z, which are the box's face normals; their order matches the indices
        // used with box.Min[i] and box.Max[i].
        Microsoft.Geospatial.VectorMath.Vector3D[] boxNormals = new Microsoft.Geospatial.VectorMath.Vector3D[1][]
        {
            new Microsoft.Geospatial.VectorMath.Vector3D[3]
            {
                new Microsoft.Geospatial.VectorMath.Vector3D(1.0, 0.0, 0.0),
                new Microsoft.Geospatial.VectorMath.Vector3D(0.0, 1.0, 0.0),
                new Microsoft.Geospatial.VectorMath.Vector3D(0.0, 0.0, 1.0)
            }
        }[0];
        Microsoft.Geospatial.VectorMath.Vector3D[] triangle = new Microsoft.Geospatial.VectorMath.Vector3D[3]
        {
            v0,
            v1,
            v2
        };
        Microsoft.Geospatial.VectorMath.Vector3D triangleNormal;
        double triangleOffset;
        double boxMin;
        double boxMax;
        Microsoft.Geospatial.VectorMath.Vector3D[] triangleEdges;
        for (int i = 0; i < 3; i++)
        {
            // On a coordinate axis the box interval is simply Min[i]..Max[i], so only the triangle
            // needs projecting.
            GetProjectionInterval(triangle, boxNormals[i], out triangleMin, out triangleMax);
            if (!(triangleMax < box.Min[i]) && !(triangleMin > box.Max[i]))
            {
                continue;
            }

            return false;
        }

        triangleEdges = new Microsoft.Geospatial.VectorMath.Vector3D[3]
        {
            v0 - v1,
            v1 - v2,
            v2 - v0
        };
        Microsoft.Geospatial.VectorMath.Vector3D[] boxCorners = new Microsoft.Geospatial.VectorMath.Vector3D[8]
        {
            new Microsoft.Geospatial.VectorMath.Vector3D(box.Min.X, box.Min.Y, box.Min.Z),
            new Microsoft.Geospatial.VectorMath.Vector3D(box.Min.X, box.Min.Y, box.Max.Z),
            new Microsoft.Geospatial.VectorMath.Vector3D(box.Min.X, box.Max.Y, box.Min.Z),
            new Microsoft.Geospatial.VectorMath.Vector3D(box.Min.X, box.Max.Y, box.Max.Z),
            new Microsoft.Geospatial.VectorMath.Vector3D(box.Max.X, box.Min.Y, box.Min.Z),
            new Microsoft.Geospatial.VectorMath.Vector3D(box.Max.X, box.Min.Y, box.Max.Z),
            new Microsoft.Geospatial.VectorMath.Vector3D(box.Max.X, box.Max.Y, box.Min.Z),
            new Microsoft.Geospatial.VectorMath.Vector3D(box.Max.X, box.Max.Y, box.Max.Z)
        };
        // The normalized normal and its dot with v0 describe the triangle plane as n·x = offset;
        // the box's projected interval must contain that offset.
        triangleNormal = Microsoft.Geospatial.VectorMath.Vector3D.Cross(v1 - v0, v2 - v0);
        triangleNormal.Normalize();
        triangleOffset = triangleNormal.Dot(v0);
        GetProjectionInterval(boxCorners, triangleNormal, out boxMin, out boxMax);
        if (boxMax < triangleOffset || boxMin > triangleOffset)
        {
            return false;
        }

        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                // When an edge is parallel to a box axis the cross product is zero, both intervals
                // collapse to [0, 0], and this axis never separates.
                Microsoft.Geospatial.VectorMath.Vector3D axis = Microsoft.Geospatial.VectorMath.Vector3D.Cross(triangleEdges[i], boxNormals[j]);
                GetProjectionInterval(boxCorners, axis, out boxMin, out boxMax);
                GetProjectionInterval(triangle, axis, out triangleMin, out triangleMax);
                if (boxMax < triangleMin || boxMin > triangleMax)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Barycentric test with dot products of the edges from v0; u and v are the weights of v1 and
    /// v2 scaled by the denominator dot11*dot22 - dot21^2, which is never divided out. Components
    /// of toPoint off the plane drop out of the dots with the edges.
    /// </summary>
    public static bool IsPointInTriangle(Microsoft.Geospatial.VectorMath.Vector3D point, Microsoft.Geospatial.VectorMath.Vector3D v0, Microsoft.Geospatial.VectorMath.Vector3D v1, Microsoft.Geospatial.VectorMath.Vector3D v2)
    {
        Microsoft.Geospatial.VectorMath.Vector3D edge1 = Microsoft.Geospatial.VectorMath.Vector3D.Subtract(ref v1, ref v0);
        Microsoft.Geospatial.VectorMath.Vector3D edge2 = Microsoft.Geospatial.VectorMath.Vector3D.Subtract(ref v2, ref v0);
        double dot11 = Microsoft.Geospatial.VectorMath.Vector3D.Dot(ref edge1, ref edge1);
        double dot21 = Microsoft.Geospatial.VectorMath.Vector3D.Dot(ref edge2, ref edge1);
        double dot22 = Microsoft.Geospatial.VectorMath.Vector3D.Dot(ref edge2, ref edge2);
        Microsoft.Geospatial.VectorMath.Vector3D toPoint = new Microsoft.Geospatial.VectorMath.Vector3D(point.X - v0.X, point.Y - v0.Y, point.Z - v0.Z);
        double dot1p = Microsoft.Geospatial.VectorMath.Vector3D.Dot(ref edge1, ref toPoint);
        double dot2p = Microsoft.Geospatial.VectorMath.Vector3D.Dot(ref edge2, ref toPoint);
        double u = dot1p * dot22 - dot2p * dot21;
        double v = dot2p * dot11 - dot1p * dot21;
        // u + v - dot11*dot22 + dot21*dot21 < 0 is u + v < denominator rearranged. Together with
        // u, v >= 0, points on edges v0-v1 and v0-v2 are kept, while points on edge v1-v2 are
        // rejected.
        return u + v - dot11 * dot22 + dot21 * dot21 < 0.0 & !(u < 0.0 || v < 0.0);
    }

    /// <summary>
    /// Distance to the segment when clampToSegment is true, or to the infinite line through start
    /// and end when false. At or below 0 the nearest point is start; at or above lengthSq it is
    /// end. Example: start (0,0,0), end (10,0,0), point (5,3,0) gives projection 50, lengthSq 100,
    /// ratio 0.5, the segment scaled to (5,0,0), and distance 3.
    /// </summary>
    public static double DistancePointToSegment(Microsoft.Geospatial.VectorMath.Vector3D point, Microsoft.Geospatial.VectorMath.Vector3D start, Microsoft.Geospatial.VectorMath.Vector3D end, bool clampToSegment)
    {
        Microsoft.Geospatial.VectorMath.Vector3D segment = end - start;
        Microsoft.Geospatial.VectorMath.Vector3D toPoint = point - start;
        double projection = Microsoft.Geospatial.VectorMath.Vector3D.Dot(toPoint, segment);
        // Checked before lengthSq, so a zero-length segment with clamping returns the distance to
        // start without reaching the division.
        if (clampToSegment && projection <= 0.0)
        {
            return Microsoft.Geospatial.VectorMath.Vector3D.Distance(ref point, ref start);
        }

        double lengthSq = Microsoft.Geospatial.VectorMath.Vector3D.Dot(ref segment, ref segment);
        if (clampToSegment && lengthSq <= projection)
        {
            return Microsoft.Geospatial.VectorMath.Vector3D.Distance(ref point, ref end);
        }

        // Without clamping the segment must have nonzero length, since lengthSq is the divisor.
        double ratio = projection / lengthSq;
        segment.MultiplyBy(ratio);
        // toPoint and the scaled segment are both relative to start, so their distance is the
        // perpendicular distance to the line.
        return Microsoft.Geospatial.VectorMath.Vector3D.Distance(ref toPoint, ref segment);
    }

    /// <summary>
    /// Same steps as DistancePointToSegment but with squared distances throughout; the example
    /// there gives 9 here.
    /// </summary>
    public static double DistanceSqPointToSegment(Microsoft.Geospatial.VectorMath.Vector3D point, Microsoft.Geospatial.VectorMath.Vector3D start, Microsoft.Geospatial.VectorMath.Vector3D end, bool clampToSegment)
    {
        Microsoft.Geospatial.VectorMath.Vector3D segment = Microsoft.Geospatial.VectorMath.Vector3D.Subtract(ref end, ref start);
        Microsoft.Geospatial.VectorMath.Vector3D toPoint = Microsoft.Geospatial.VectorMath.Vector3D.Subtract(ref point, ref start);
        double projection = Microsoft.Geospatial.VectorMath.Vector3D.Dot(ref toPoint, ref segment);
        if (clampToSegment && projection <= 0.0)
        {
            return Microsoft.Geospatial.VectorMath.Vector3D.DistanceSq(ref point, ref start);
        }

        double lengthSq = Microsoft.Geospatial.VectorMath.Vector3D.Dot(ref segment, ref segment);
        if (clampToSegment && lengthSq <= projection)
        {
            return Microsoft.Geospatial.VectorMath.Vector3D.DistanceSq(ref point, ref end);
        }

        double ratio = projection / lengthSq;
        segment.MultiplyBy(ratio);
        return Microsoft.Geospatial.VectorMath.Vector3D.DistanceSq(ref toPoint, ref segment);
    }

    /// <summary>
    /// Evaluates A*x + B*y + C*z - D, so the plane is taken as A*x + B*y + C*z = D. The value is a
    /// true distance only when (A, B, C) has unit length.
    /// </summary>
    public static float FloatPlaneSignedDistance(Plane2 plane, Vector3F point)
    {
        return plane.A * point.X + plane.B * point.Y + plane.C * point.Z - plane.D;
    }

    /// <summary>
    /// Double-precision counterpart with the same A*x + B*y + C*z = D convention.
    /// </summary>
    public static double PlaneSignedDistance(Microsoft.Geospatial.VectorMath.Plane3D plane, Microsoft.Geospatial.VectorMath.Vector3D point)
    {
        return plane.A * point.X + plane.B * point.Y + plane.C * point.Z - plane.D;
    }

    /// <summary>
    /// Moves the point along plane.Normal by minus its signed distance; the result lies on the
    /// plane when Normal is the unit vector (A, B, C).
    /// </summary>
    public static Vector3F ProjectPointOntoFloatPlane(Plane2 plane, Vector3F point)
    {
        return point - FloatPlaneSignedDistance(plane, point) * plane.Normal;
    }

    public static Microsoft.Geospatial.VectorMath.Vector3D ProjectPointOntoPlane(Microsoft.Geospatial.VectorMath.Plane3D plane, Microsoft.Geospatial.VectorMath.Vector3D point)
    {
        return point - PlaneSignedDistance(plane, point) * plane.Normal;
    }

    /// <summary>
    /// Solves start + t*(end - start) on the plane with t = (D - n·start) / (n·(end - start)). t is
    /// not limited to [0, 1], so the result can lie beyond either end. Example: plane z = 5 (A=B=0,
    /// C=1, D=5), start (0,0,0) and end (0,0,2) give t 2.5 and intersection (0,0,5).
    /// </summary>
    public static bool IntersectLinePlane(Microsoft.Geospatial.VectorMath.Plane3D plane, Microsoft.Geospatial.VectorMath.Vector3D start, Microsoft.Geospatial.VectorMath.Vector3D end, out Microsoft.Geospatial.VectorMath.Vector3D intersection)
    {
        Microsoft.Geospatial.VectorMath.Vector3D direction = Microsoft.Geospatial.VectorMath.Vector3D.Subtract(ref end, ref start);
        double numerator = plane.D - plane.A * start.X - plane.B * start.Y - plane.C * start.Z;
        double denominator = plane.A * direction.X + plane.B * direction.Y + plane.C * direction.Z;
        // A zero denominator means the line is parallel to the plane or start equals end;
        // intersection is then default.
        if (denominator == 0.0)
        {
            intersection = default;
            return false;
        }

        double ratio = numerator / denominator;
        intersection = Microsoft.Geospatial.VectorMath.Vector3D.Add(start, Microsoft.Geospatial.VectorMath.Vector3D.Multiply(ref direction, ratio));
        return true;
    }

    /// <summary>
    /// Gives the ray parameter to the plane in units of Direction's length. A negative distance
    /// (plane behind the origin) still returns true; only a direction parallel to the plane returns
    /// false.
    /// </summary>
    public static bool RayPlaneDistance(Microsoft.Geospatial.VectorMath.Plane3D plane, Microsoft.Geospatial.VectorMath.Ray3D ray, out double distance)
    {
        double numerator = plane.D - plane.A * ray.Origin.X - plane.B * ray.Origin.Y - plane.C * ray.Origin.Z;
        double denominator = plane.A * ray.Direction.X + plane.B * ray.Direction.Y + plane.C * ray.Direction.Z;
        if (denominator == 0.0)
        {
            distance = 0.0;
            return false;
        }

        distance = numerator / denominator;
        return true;
    }

    /// <summary>
    /// Shifts all points so that point sits at the origin, then builds the edge line lineA*x +
    /// lineB*y + lineC = 0. At the origin that expression is just lineC, so its sign is compared
    /// with the value at opposite. inclusive lets a point or opposite on the edge line count as the
    /// same side. Example: edge (0,0)-(1,0), opposite (0,1) and point (0.5,0.5) give lineC -0.5 and
    /// oppositeSide -1; the product 0.5 gives true.
    /// </summary>
    public static bool IsOnSameSideOfEdge(Vector2D edgeStart, Vector2D edgeEnd, Vector2D opposite, Vector2D point, bool inclusive)
    {
        double startX = edgeStart.X - point.X;
        double startY = edgeStart.Y - point.Y;
        double endX = edgeEnd.X - point.X;
        double endY = edgeEnd.Y - point.Y;
        double oppositeX = opposite.X - point.X;
        double oppositeY = opposite.Y - point.Y;
        double lineA = endY - startY;
        double lineB = startX - endX;
        double lineC = endX * startY - startX * endY;
        double oppositeSide = lineA * oppositeX + lineB * oppositeY + lineC;
        double pointSide = lineC;
        if (!inclusive)
        {
            return oppositeSide * pointSide > 0.0;
        }

        return oppositeSide * pointSide >= 0.0;
    }

    /// <summary>
    /// True only when a and b both lie on the line through c and d, and c and d both lie on the
    /// line through a and b; comparisons are exact.
    /// </summary>
    public static bool AreCollinear(Vector2D a, Vector2D b, Vector2D c, Vector2D d)
    {
        double cross1 = Vector2D.Cross(a - c, d - c);
        double cross2 = Vector2D.Cross(b - c, d - c);
        double cross3 = Vector2D.Cross(c - a, b - a);
        double cross4 = Vector2D.Cross(d - a, b - a);
        return cross1 == 0.0 && cross2 == 0.0 && cross3 == 0.0 && cross4 == 0.0;
    }

    /// <summary>
    /// Segments that share an endpoint are settled first and count only with includeTouching.
    /// Otherwise the two lines are intersected, and the crossing must project within both segments,
    /// endpoints included. So a crossing at an interior point, or an endpoint resting on the other
    /// segment's interior, gives true even without includeTouching.
    /// </summary>
    public static bool SegmentsIntersect(Vector2D a, Vector2D b, Vector2D c, Vector2D d, bool includeTouching = false)
    {
        double lineA1;
        double lineB1;
        double lineA2;
        double lineB2;
        double determinant;
        double inverse01;
        double inverse10;
        double inverse11;
        double lineC1;
        double lineC2;
        double intersectionX;
        double intersectionY;
        double direction1X;
        double direction1Y;
        double projection1;
        double direction2X;
        double direction2Y;
        double projection2;
        if ((a.X == c.X && a.Y == c.Y) || (a.X == d.X && a.Y == d.Y) || (b.X == c.X && b.Y == c.Y) || (b.X == d.X && b.Y == d.Y))
        {
            // A shared endpoint alone returns false here, with no further test.
            if (!includeTouching)
            {
                return false;
            }

            // Collinear pairs are put into Vector2D.CompareTo order so their ends can be compared.
            // The result is true only when the segments are not identical and one's end equals the
            // other's start (a == d or b == c).
            if (AreCollinear(a, b, c, d))
            {
                if (b.CompareTo(a) == -1)
                {
                    a.Swap(ref b);
                }

                if (d.CompareTo(c) == -1)
                {
                    c.Swap(ref d);
                }

                bool sameSegment = a == c && b == d;
                bool notAdjoining = a != d && b != c;
                return !sameSegment && !notAdjoining;
            }

            // Non-collinear segments sharing an endpoint meet only there; includeTouching is known
            // to be true at this point.
            return includeTouching;
        }

        // Each line is written as lineA*x + lineB*y = lineC, with (lineA, lineB) perpendicular to
        // its segment.
        lineA1 = a.Y - b.Y;
        lineB1 = b.X - a.X;
        lineA2 = c.Y - d.Y;
        lineB2 = d.X - c.X;
        determinant = lineA1 * lineB2 - lineA2 * lineB1;
        // Parallel or collinear without a shared endpoint: after the same ordering, true only with
        // includeTouching when they adjoin end to start and are not identical.
        if (determinant == 0.0)
        {
            if (b.CompareTo(a) == -1)
            {
                a.Swap(ref b);
            }

            if (d.CompareTo(c) == -1)
            {
                c.Swap(ref d);
            }

            bool sameSegment = a == c && b == d;
            bool notAdjoining = a != d && b != c;
            return !sameSegment && !notAdjoining && includeTouching;
        }

        // The 2x2 system is solved with its inverse matrix. Example: a (0,0), b (2,2), c (0,2), d
        // (2,0) give determinant -8, lineC1 0 and lineC2 4, so the crossing is (1,1).
        determinant = 1.0 / determinant;
        double inverse00 = lineB2 * determinant;
        inverse01 = (0.0 - lineB1) * determinant;
        inverse10 = (0.0 - lineA2) * determinant;
        inverse11 = lineA1 * determinant;
        lineC1 = lineA1 * a.X + lineB1 * a.Y;
        lineC2 = lineA2 * c.X + lineB2 * c.Y;
        intersectionX = inverse00 * lineC1 + inverse01 * lineC2;
        intersectionY = inverse10 * lineC1 + inverse11 * lineC2;
        // (lineB1, -lineA1) equals b - a, so projection1 lies in [0, |b - a|^2] exactly when the
        // crossing lies between a and b; in the example it is 4 against 8.
        direction1X = lineB1;
        direction1Y = 0.0 - lineA1;
        projection1 = (intersectionX - a.X) * direction1X + (intersectionY - a.Y) * direction1Y;
        if (projection1 < 0.0 || projection1 > direction1X * direction1X + direction1Y * direction1Y)
        {
            return false;
        }

        direction2X = lineB2;
        direction2Y = 0.0 - lineA2;
        projection2 = (intersectionX - c.X) * direction2X + (intersectionY - c.Y) * direction2Y;
        if (projection2 < 0.0 || projection2 > direction2X * direction2X + direction2Y * direction2Y)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns indices into the caller's list, three per triangle. Returns null for fewer than 3
    /// points or when ear clipping finds no ear. The ring is copied first, because
    /// EarClipTriangulate removes points from the list it is given.
    /// </summary>
    public static System.Collections.Generic.List<int> Triangulate(System.Collections.Generic.List<Vector2D> ring)
    {
        if (ring == null)
        {
            throw new System.ArgumentNullException("ring");
        }

        int count = ring.Count;
        if (count < 3)
        {
            return null;
        }

        ring = new System.Collections.Generic.List<Vector2D>(ring);
        // A clockwise ring is reversed, so EarClipTriangulate always sees the winding in which
        // convex corners give a positive cross product.
        bool reversed = IsClockwise(ring);
        if (reversed)
        {
            ring.Reverse();
        }

        System.Collections.Generic.List<int> triangles = EarClipTriangulate(ring);
        if (triangles != null && reversed)
        {
            for (int i = 0; i < triangles.Count; i++)
            {
                // Position i in the reversed copy is position count - 1 - i in the caller's ring;
                // with 5 points, index 0 maps back to 4.
                int index = count - triangles[i] - 1;
                triangles[i] = index;
                if (index < 0)
                {
                    throw new System.InvalidOperationException();
                }
            }
        }

        return triangles;
    }

    /// <summary>
    /// Repeatedly finds a corner whose triangle with its two neighbours is an ear, records that
    /// triangle, and removes points from ring in place until fewer than 3 remain. Expects the
    /// winding Triangulate supplies. Returns indices into ring as it was on entry, or null when a
    /// full search finds no ear.
    /// </summary>
    public static System.Collections.Generic.List<int> EarClipTriangulate(System.Collections.Generic.IList<Vector2D> ring)
    {
        if (ring == null)
        {
            throw new System.ArgumentNullException("ring");
        }

        if (ring.Count < 3)
        {
            throw new System.ArgumentException("Argument must have at least 3 entries", "ring");
        }

        // A simple ring of n points yields n - 2 triangles, which is 3n - 6 indices.
        System.Collections.Generic.List<int> triangles = new System.Collections.Generic.List<int>(ring.Count * 3 - 6);
        // A point that appears more than once keeps its last position, which is why a triangle
        // whose points share an index is dropped below.
        System.Collections.Generic.Dictionary<Vector2D, int> indexByPoint = new System.Collections.Generic.Dictionary<Vector2D, int>();
        for (int i = 0; i < ring.Count; i++)
        {
            indexByPoint[ring[i]] = i;
        }

        while (ring.Count >= 3)
        {
            Vector2D previous = default;
            Vector2D current = default;
            Vector2D next = default;
            int previousIndex = -1;
            int currentIndex = -1;
            int nextIndex = -1;
            bool found = false;
            // Pass 0 is strict: a vertex lying on an edge of the candidate triangle also
            // disqualifies it. Pass 1 runs only when pass 0 found nothing, and then blocks only
            // vertices strictly inside.
            for (int pass = 0; pass < 2; pass++)
            {
                bool inclusive = pass == 0;
                currentIndex = 0;
                while (currentIndex < ring.Count)
                {
                    nextIndex = currentIndex + 1;
                    if (nextIndex >= ring.Count)
                    {
                        nextIndex = 0;
                    }

                    previousIndex = currentIndex - 1;
                    if (previousIndex < 0)
                    {
                        previousIndex = ring.Count - 1;
                    }

                    previous = ring[previousIndex];
                    current = ring[currentIndex];
                    next = ring[nextIndex];
                    // Cross product of (next - current) and (previous - current): positive at a
                    // convex corner for this winding, negative at a reflex corner, which can never
                    // be an ear.
                    double cross = (next.X - current.X) * (previous.Y - current.Y) - (previous.X - current.X) * (next.Y - current.Y);
                    if (cross < 0.0)
                    {
                        currentIndex++;
                        continue;
                    }

                    // A zero cross product (collinear or repeated points) skips both checks, and
                    // the corner is clipped at once.
                    if (cross != 0.0)
                    {
                        bool isEar = true;
                        for (int k = 0; k < ring.Count; k++)
                        {
                            int edgeEndIndex = ((k == ring.Count - 1) ? 0 : (k + 1));
                            Vector2D edgeStart = ring[k];
                            Vector2D edgeEnd = ring[edgeEndIndex];
                            // The new diagonal next-previous must not cross any ring edge. Edges
                            // sharing an endpoint with it do not count, since includeTouching is
                            // left false.
                            if (SegmentsIntersect(next, previous, edgeStart, edgeEnd))
                            {
                                isEar = false;
                                break;
                            }
                        }

                        if (!isEar)
                        {
                            currentIndex++;
                            continue;
                        }

                        for (int k = 0; k < ring.Count; k++)
                        {
                            if (k == previousIndex || k == currentIndex || k == nextIndex)
                            {
                                continue;
                            }

                            Vector2D candidate = ring[k];
                            // Any other vertex on the inner side of all three triangle edges
                            // blocks the ear; copies of the triangle's own points are skipped.
                            if (!(candidate == previous) && !(candidate == current) && !(candidate == next) && IsOnSameSideOfEdge(previous, current, next, candidate, inclusive) && IsOnSameSideOfEdge(current, next, previous, candidate, inclusive) && IsOnSameSideOfEdge(next, previous, current, candidate, inclusive))
                            {
                                isEar = false;
                                break;
                            }
                        }

                        if (!isEar)
                        {
                            currentIndex++;
                            continue;
                        }
                    }

                    found = true;
                    break;
                }

                if (found)
                {
                    break;
                }
            }

            if (found)
            {
                // Ring positions shift as points are removed, so original indices come from
                // indexByPoint rather than from currentIndex.
                int previousVertex = indexByPoint[previous];
                int currentVertex = indexByPoint[current];
                int nextVertex = indexByPoint[next];
                if (previousVertex != currentVertex && currentVertex != nextVertex && previousVertex != nextVertex)
                {
                    triangles.Add(previousVertex);
                    triangles.Add(currentVertex);
                    triangles.Add(nextVertex);
                }

                // When the point after next is previous (as with three points left), or previous
                // equals next, all three points are removed. They go largest position first, so
                // each removal leaves the remaining positions valid; otherwise only the ear tip is
                // removed.
                int afterNextIndex = ((nextIndex + 1 < ring.Count) ? (nextIndex + 1) : 0);
                if (ring[afterNextIndex] == previous || previous == next)
                {
                    int[] indices = new int[3] { previousIndex, currentIndex, nextIndex };
                    System.Array.Sort(indices, (left, right) => -left.CompareTo(right));
                    foreach (int index in indices)
                    {
                        ring.RemoveAt(index);
                    }
                }
                else
                {
                    ring.RemoveAt(currentIndex);
                }

                continue;
            }

            // No ear in either pass: null is returned, and any triangles already found are
            // discarded.
            return null;
        }

        return triangles;
    }

    /// <summary>
    /// Sums (x2 - x1)(y2 + y1) over every edge, closing from the last point to the first; the sum
    /// is minus twice the signed area, so positive means clockwise with y pointing up. At least one
    /// point is needed, since points[Count - 1] is read first. Example: (0,0),(1,0),(1,1),(0,1)
    /// sums to -2, so false.
    /// </summary>
    public static bool IsClockwise(System.Collections.Generic.IList<Vector2D> points)
    {
        if (points == null)
        {
            throw new System.ArgumentNullException("points");
        }

        double sum = 0.0;
        Vector2D previous = points[points.Count - 1];
        for (int i = 0; i < points.Count; i++)
        {
            Vector2D point = points[i];
            sum += (point.X - previous.X) * (point.Y + previous.Y);
            previous = point;
        }

        return sum > 0.0;
    }

    /// <summary>
    /// Each point's dot with axis gives its projection; axis need not be unit length when both sets
    /// compared use the same one. With no points, min stays +infinity and max -infinity.
    /// </summary>
    private static void GetProjectionInterval(System.Collections.Generic.IEnumerable<Microsoft.Geospatial.VectorMath.Vector3D> points, Microsoft.Geospatial.VectorMath.Vector3D axis, out double min, out double max)
    {
        min = double.PositiveInfinity;
        max = double.NegativeInfinity;
        foreach (Microsoft.Geospatial.VectorMath.Vector3D item in points)
        {
            double projection = axis.Dot(item);
            if (projection < min)
            {
                min = projection;
            }

            if (projection > max)
            {
                max = projection;
            }
        }
    }

    /// <summary>
    /// Fans triangles from ring[0] and weights each triangle's centroid by its signed area, with
    /// coordinates taken relative to ring[0]. Winding does not matter, since the sign cancels in
    /// the division, but a ring of zero area divides by zero. Example: (0,0),(2,0),(2,2),(0,2)
    /// gives area sum -8, divisor -24 and sums -24 and -24, so the centroid is (1,1).
    /// </summary>
    public static Vector2D Centroid(System.Collections.Generic.IList<Vector2D> ring)
    {
        if (ring == null)
        {
            throw new System.ArgumentNullException("ring");
        }

        if (ring.Count == 0)
        {
            throw new System.ArgumentException("Must have at least one point", "ring");
        }

        Vector2D origin = ring[0];
        double area = 0.0;
        double sumX = 0.0;
        double sumY = 0.0;
        int i = 0;
        int j = ring.Count - 1;
        while (i < ring.Count)
        {
            Vector2D current = ring[i];
            Vector2D previous = ring[j];
            // Twice the signed area of triangle ring[0], current, previous; edges touching ring[0]
            // contribute zero.
            double cross = (current.X - origin.X) * (previous.Y - origin.Y) - (previous.X - origin.X) * (current.Y - origin.Y);
            area += cross;
            // current + previous - 2*origin is three times the triangle's centroid offset from
            // origin, which is why the divisor is area * 3.
            sumX += (current.X + previous.X - 2.0 * origin.X) * cross;
            sumY += (current.Y + previous.Y - 2.0 * origin.Y) * cross;
            j = i++;
        }

        double divisor = area * 3.0;
        return new Vector2D(sumX / divisor + origin.X, sumY / divisor + origin.Y);
    }

    /// <summary>
    /// Half the 2D cross product of the edges from a: a signed area whose sign flips with vertex
    /// order.
    /// </summary>
    public static double TriangleArea(Vector2D a, Vector2D b, Vector2D c)
    {
        return 0.5 * Vector2D.Cross(b - a, c - a);
    }

    public static float TriangleAreaF(Vector2F a, Vector2F b, Vector2F c)
    {
        return 0.5f * Vector2F.Cross(b - a, c - a);
    }

    /// <summary>
    /// s and t are the weights of v1 and v2, divided by the signed area so either winding works.
    /// With tolerance 0, points on an edge are rejected; a positive tolerance lets points just
    /// outside pass. A degenerate triangle's area is replaced by 1 to avoid dividing by zero, so
    /// its s and t are no longer barycentric. Example: (0,0),(1,0),(0,1) and point (0.25,0.25) give
    /// area 0.5, s 0.25, t 0.25 and remainder 0.5, so true.
    /// </summary>
    public static bool PointInTriangle(Vector2D point, Vector2D v0, Vector2D v1, Vector2D v2, double tolerance = 0.0)
    {
        double area = TriangleArea(v0, v1, v2);
        if (area == 0.0)
        {
            area = 1.0;
        }

        double s = (v0.Y * v2.X - v0.X * v2.Y + (v2.Y - v0.Y) * point.X + (v0.X - v2.X) * point.Y) / (2.0 * area);
        if (s <= 0.0 - tolerance)
        {
            return false;
        }

        double t = (v0.X * v1.Y - v0.Y * v1.X + (v0.Y - v1.Y) * point.X + (v1.X - v0.X) * point.Y) / (2.0 * area);
        if (t <= 0.0 - tolerance)
        {
            return false;
        }

        return 1.0 - s - t > 0.0 - tolerance;
    }

    /// <summary>
    /// Single-precision counterpart of PointInTriangle with the same formulas, tolerance rule and
    /// zero-area substitution.
    /// </summary>
    public static bool PointInTriangleF(Vector2F point, Vector2F v0, Vector2F v1, Vector2F v2, float tolerance = 0f)
    {
        float area = TriangleAreaF(v0, v1, v2);
        if (area == 0f)
        {
            area = 1f;
        }

        float s = (v0.Y * v2.X - v0.X * v2.Y + (v2.Y - v0.Y) * point.X + (v0.X - v2.X) * point.Y) / (2f * area);
        if (s <= 0f - tolerance)
        {
            return false;
        }

        float t = (v0.X * v1.Y - v0.Y * v1.X + (v0.Y - v1.Y) * point.X + (v1.X - v0.X) * point.Y) / (2f * area);
        if (t <= 0f - tolerance)
        {
            return false;
        }

        return 1f - s - t > 0f - tolerance;
    }

    /// <summary>
    /// True when all three points lie on the outer side of the edge, each with a cross product,
    /// scaled by the edge length, of at least tolerance. orientation is the sign of the owning
    /// triangle's own cross product, which makes the test work for either winding: interior points
    /// give a negative product and outside points a positive one. A zero orientation is treated as
    /// 1.
    /// </summary>
    private static bool AllPointsOnSideOfEdge(Vector2D a, Vector2D b, Vector2D c, Vector2D edgeStart, Vector2D edgeEnd, double orientation, double tolerance)
    {
        Vector2D edge = edgeEnd - edgeStart;
        if (orientation == 0.0)
        {
            orientation = 1.0;
        }

        if (Vector2D.Cross(a - edgeStart, edge) * orientation < tolerance)
        {
            return false;
        }

        if (Vector2D.Cross(b - edgeStart, edge) * orientation < tolerance)
        {
            return false;
        }

        if (Vector2D.Cross(c - edgeStart, edge) * orientation < tolerance)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Single-precision counterpart of AllPointsOnSideOfEdge.
    /// </summary>
    private static bool AllPointsOnSideOfEdgeF(Vector2F a, Vector2F b, Vector2F c, Vector2F edgeStart, Vector2F edgeEnd, float orientation, float tolerance)
    {
        Vector2F edge = edgeEnd - edgeStart;
        if (orientation == 0f)
        {
            orientation = 1f;
        }

        if (Vector2F.Cross(a - edgeStart, edge) * orientation < tolerance)
        {
            return false;
        }

        if (Vector2F.Cross(b - edgeStart, edge) * orientation < tolerance)
        {
            return false;
        }

        if (Vector2F.Cross(c - edgeStart, edge) * orientation < tolerance)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Tries the six edges of both triangles as separating lines. Returns false as soon as one edge
    /// has all three points of the other triangle on its outer side, at least tolerance beyond it.
    /// Returns true only when no edge separates them. With tolerance 0, triangles that only touch
    /// along an edge give false; a larger tolerance needs a wider gap before false is returned.
    /// </summary>
    public static bool TrianglesDoNotOverlap(Vector2D a0, Vector2D a1, Vector2D a2, Vector2D b0, Vector2D b1, Vector2D b2, double tolerance = 0.0)
    {
        // Math.Sign gives -1, 0 or 1; 0 for a degenerate triangle.
        double orientationA = System.Math.Sign(Vector2D.Cross(a1 - a0, a2 - a0));
        double orientationB = System.Math.Sign(Vector2D.Cross(b1 - b0, b2 - b0));
        if (AllPointsOnSideOfEdge(b0, b1, b2, a0, a1, orientationA, tolerance))
        {
            return false;
        }

        if (AllPointsOnSideOfEdge(b0, b1, b2, a1, a2, orientationA, tolerance))
        {
            return false;
        }

        if (AllPointsOnSideOfEdge(b0, b1, b2, a2, a0, orientationA, tolerance))
        {
            return false;
        }

        if (AllPointsOnSideOfEdge(a0, a1, a2, b0, b1, orientationB, tolerance))
        {
            return false;
        }

        if (AllPointsOnSideOfEdge(a0, a1, a2, b1, b2, orientationB, tolerance))
        {
            return false;
        }

        if (AllPointsOnSideOfEdge(a0, a1, a2, b2, b0, orientationB, tolerance))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Single-precision counterpart of TrianglesDoNotOverlap with the same return convention.
    /// </summary>
    public static bool TrianglesDoNotOverlapF(Vector2F a0, Vector2F a1, Vector2F a2, Vector2F b0, Vector2F b1, Vector2F b2, float tolerance = 0f)
    {
        float orientationA = System.Math.Sign(Vector2F.Cross(a1 - a0, a2 - a0));
        float orientationB = System.Math.Sign(Vector2F.Cross(b1 - b0, b2 - b0));
        if (AllPointsOnSideOfEdgeF(b0, b1, b2, a0, a1, orientationA, tolerance))
        {
            return false;
        }

        if (AllPointsOnSideOfEdgeF(b0, b1, b2, a1, a2, orientationA, tolerance))
        {
            return false;
        }

        if (AllPointsOnSideOfEdgeF(b0, b1, b2, a2, a0, orientationA, tolerance))
        {
            return false;
        }

        if (AllPointsOnSideOfEdgeF(a0, a1, a2, b0, b1, orientationB, tolerance))
        {
            return false;
        }

        if (AllPointsOnSideOfEdgeF(a0, a1, a2, b1, b2, orientationB, tolerance))
        {
            return false;
        }

        if (AllPointsOnSideOfEdgeF(a0, a1, a2, b2, b0, orientationB, tolerance))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Classifies the origin against each axis slab, picks the near face the ray reaches last, and
    /// checks that the hit on it lies within the box on the other two axes. Returns Inside with
    /// hitPoint = origin when the origin is in the box, bounds included; Intersects with the entry
    /// point; or None with a zero hitPoint. Example: box [0,1]^3, origin (-1,0.5,0.5), direction
    /// (1,0,0): only X lies outside, its distance is 1, and the hit is (0,0.5,0.5).
    /// </summary>
    public static RayBoxHit RayBoxIntersect(Microsoft.Geospatial.VectorMath.Ray3D ray, BoundingBox3D box, out Microsoft.Geospatial.VectorMath.Vector3D hitPoint)
    {
        BoxSide sideX;
        BoxSide sideY;
        BoxSide sideZ;
        Microsoft.Geospatial.VectorMath.Vector3D candidatePlane;
        bool inside = true;
        if (ray.Origin.X < box.Min.X)
        {
            sideX = BoxSide.Below;
            candidatePlane.X = box.Min.X;
            inside = false;
        }
        else if (ray.Origin.X > box.Max.X)
        {
            sideX = BoxSide.Above;
            candidatePlane.X = box.Max.X;
            inside = false;
        }
        else
        {
            // An axis the origin lies within has no near face; its distance below is -1, so this
            // coordinate is never copied into hitPoint.
            candidatePlane.X = 0.0;
            sideX = BoxSide.Inside;
        }

        if (ray.Origin.Y < box.Min.Y)
        {
            sideY = BoxSide.Below;
            candidatePlane.Y = box.Min.Y;
            inside = false;
        }
        else if (ray.Origin.Y > box.Max.Y)
        {
            sideY = BoxSide.Above;
            candidatePlane.Y = box.Max.Y;
            inside = false;
        }
        else
        {
            candidatePlane.Y = 0.0;
            sideY = BoxSide.Inside;
        }

        if (ray.Origin.Z < box.Min.Z)
        {
            sideZ = BoxSide.Below;
            candidatePlane.Z = box.Min.Z;
            inside = false;
        }
        else if (ray.Origin.Z > box.Max.Z)
        {
            sideZ = BoxSide.Above;
            candidatePlane.Z = box.Max.Z;
            inside = false;
        }
        else
        {
            candidatePlane.Z = 0.0;
            sideZ = BoxSide.Inside;
        }

        if (inside)
        {
            hitPoint = ray.Origin;
            return RayBoxHit.Inside;
        }

        Microsoft.Geospatial.VectorMath.Vector3D planeDistances;
        // Distance along the ray to each near face; -1 marks an axis with no near face or a zero
        // direction component, and such an axis can never be picked once a face is in front.
        if (sideX != BoxSide.Inside && ray.Direction.X != 0.0)
        {
            planeDistances.X = (candidatePlane.X - ray.Origin.X) / ray.Direction.X;
        }
        else
        {
            planeDistances.X = -1.0;
        }

        if (sideY != BoxSide.Inside && ray.Direction.Y != 0.0)
        {
            planeDistances.Y = (candidatePlane.Y - ray.Origin.Y) / ray.Direction.Y;
        }
        else
        {
            planeDistances.Y = -1.0;
        }

        if (sideZ != BoxSide.Inside && ray.Direction.Z != 0.0)
        {
            planeDistances.Z = (candidatePlane.Z - ray.Origin.Z) / ray.Direction.Z;
        }
        else
        {
            planeDistances.Z = -1.0;
        }

        // The largest distance is the entry face, because the ray is inside the box only after
        // crossing every slab it started outside of.
        int plane = 0;
        double distance = planeDistances.X;
        if (planeDistances.Y > distance)
        {
            plane = 1;
            distance = planeDistances.Y;
        }

        if (planeDistances.Z > distance)
        {
            plane = 2;
            distance = planeDistances.Z;
        }

        // A negative maximum means every near face is behind the origin or unreachable, so the box
        // is missed.
        if (distance < 0.0)
        {
            hitPoint = Microsoft.Geospatial.VectorMath.Vector3D.Zero;
            return RayBoxHit.None;
        }

        // On the two axes other than the entry face the hit coordinate must lie within the box,
        // bounds included; on the entry axis the face's coordinate is copied.
        if (plane != 0)
        {
            hitPoint.X = ray.Origin.X + distance * ray.Direction.X;
            if (hitPoint.X < box.Min.X || hitPoint.X > box.Max.X)
            {
                hitPoint = Microsoft.Geospatial.VectorMath.Vector3D.Zero;
                return RayBoxHit.None;
            }
        }
        else
        {
            hitPoint.X = candidatePlane.X;
        }

        if (plane != 1)
        {
            hitPoint.Y = ray.Origin.Y + distance * ray.Direction.Y;
            if (hitPoint.Y < box.Min.Y || hitPoint.Y > box.Max.Y)
            {
                hitPoint = Microsoft.Geospatial.VectorMath.Vector3D.Zero;
                return RayBoxHit.None;
            }
        }
        else
        {
            hitPoint.Y = candidatePlane.Y;
        }

        if (plane != 2)
        {
            hitPoint.Z = ray.Origin.Z + distance * ray.Direction.Z;
            if (hitPoint.Z < box.Min.Z || hitPoint.Z > box.Max.Z)
            {
                hitPoint = Microsoft.Geospatial.VectorMath.Vector3D.Zero;
                return RayBoxHit.None;
            }
        }
        else
        {
            hitPoint.Z = candidatePlane.Z;
        }

        return RayBoxHit.Intersects;
    }

    /// <summary>
    /// Solves |Origin + t*Direction - center|^2 = radius^2 as a*t^2 + 2*halfB*t + c = 0, with a =
    /// |Direction|^2. True when some root lies at or ahead of the origin, which includes an origin
    /// inside the sphere (near root negative, far root positive). Direction must be nonzero, as a
    /// is a divisor.
    /// </summary>
    public static bool RaySphereIntersects(Microsoft.Geospatial.VectorMath.Ray3D ray, Microsoft.Geospatial.VectorMath.Vector3D center, double radius)
    {
        Microsoft.Geospatial.VectorMath.Vector3D toOrigin = Microsoft.Geospatial.VectorMath.Vector3D.Subtract(ref ray.Origin, ref center);
        double directionLengthSq = ray.Direction.LengthSq();
        double halfB = Microsoft.Geospatial.VectorMath.Vector3D.Dot(ref toOrigin, ref ray.Direction);
        double c = toOrigin.LengthSq() - radius * radius;
        double discriminant = halfB * halfB - directionLengthSq * c;
        if (discriminant < 0.0)
        {
            return false;
        }

        if (discriminant > 0.0)
        {
            double root = System.Math.Sqrt(discriminant);
            double inverse = 1.0 / directionLengthSq;
            double near = (0.0 - halfB - root) * inverse;
            double far = (0.0 - halfB + root) * inverse;
            return near >= 0.0 || far >= 0.0;
        }

        // Zero discriminant: the ray is tangent, with its single root at -halfB / a.
        return 0.0 - halfB / directionLengthSq >= 0.0;
    }

    /// <summary>
    /// Same quadratic as RaySphereIntersects, returning how many intersection points lie at or
    /// ahead of the origin. With two, first is the nearer; from inside the sphere only the exit
    /// point is returned, in first; unused outputs are zero. Example: center (0,0,0), radius 1,
    /// origin (-3,0,0), direction (1,0,0) give halfB -3, c 8, discriminant 1 and t of 2 and 4, so
    /// the points are (-1,0,0) and (1,0,0).
    /// </summary>
    public static int RaySphereIntersect(Microsoft.Geospatial.VectorMath.Ray3D ray, BoundingSphere sphere, out Microsoft.Geospatial.VectorMath.Vector3D first, out Microsoft.Geospatial.VectorMath.Vector3D second)
    {
        Microsoft.Geospatial.VectorMath.Vector3D toOrigin = Microsoft.Geospatial.VectorMath.Vector3D.Subtract(ray.Origin, sphere.GetCenter());
        double directionLengthSq = ray.Direction.LengthSq();
        double halfB = Microsoft.Geospatial.VectorMath.Vector3D.Dot(ref toOrigin, ref ray.Direction);
        double c = toOrigin.LengthSq() - sphere.GetRadius() * sphere.GetRadius();
        double discriminant = halfB * halfB - directionLengthSq * c;
        if (discriminant < 0.0)
        {
            first = Microsoft.Geospatial.VectorMath.Vector3D.Zero;
            second = Microsoft.Geospatial.VectorMath.Vector3D.Zero;
            return 0;
        }

        if (discriminant > 0.0)
        {
            double root = System.Math.Sqrt(discriminant);
            double inverse = 1.0 / directionLengthSq;
            double near = (0.0 - halfB - root) * inverse;
            double far = (0.0 - halfB + root) * inverse;
            // near never exceeds far, because root and a are both positive, so near >= 0 means
            // both points lie ahead.
            if (near >= 0.0)
            {
                first = ray.Origin + near * ray.Direction;
                second = ray.Origin + far * ray.Direction;
                return 2;
            }

            if (far >= 0.0)
            {
                first = ray.Origin + far * ray.Direction;
                second = Microsoft.Geospatial.VectorMath.Vector3D.Zero;
                return 1;
            }

            first = Microsoft.Geospatial.VectorMath.Vector3D.Zero;
            second = Microsoft.Geospatial.VectorMath.Vector3D.Zero;
            return 0;
        }

        if (0.0 - halfB / directionLengthSq >= 0.0)
        {
            first = ray.Origin + (0.0 - halfB / directionLengthSq) * ray.Direction;
            second = Microsoft.Geospatial.VectorMath.Vector3D.Zero;
            return 1;
        }

        first = Microsoft.Geospatial.VectorMath.Vector3D.Zero;
        second = Microsoft.Geospatial.VectorMath.Vector3D.Zero;
        return 0;
    }

    /// <summary>
    /// Where the ray origin lies relative to one axis's slab of the box.
    /// </summary>
    private enum BoxSide
    {
        Above = 0,
        Below = 1,
        Inside = 2
    }
}
