/*
 * Models a sphere moving along a straight sweep vector and tests it against points, segments,
 * planes, triangles and boxes, reporting contact as a sweep parameter t where 0 is the start and 1
 * the end of the sweep. ResolveCollision asks an ISweptSphereIntersector to fill a HitList, takes
 * the first one or two hits marked Intersects, moves the position just off the contact plane and
 * slides the destination along that plane, or along the crease between two planes hit at the same
 * distance. Values are immutable, and the cached sweep length is part of equality.
 */
using Microsoft.Geospatial.VectorMath;
using System;
using System.Collections.ObjectModel;

internal struct SweptSphere : IEquatable<SweptSphere>
{
    public enum SegmentHit
    {
        Miss = 0,
        Graze = 1,
        Hit = 2
    }

    /// <summary>
    /// Gap kept between the sphere and a contact plane; ResolveCollision uses the same 0.0001 as a
    /// literal.
    /// </summary>
    private const double Offset = 0.0001;

    private readonly BoundingSphere sphere;
    private readonly Vector3D sweep;
    /// <summary>
    /// Cached length of sweep, used by IntersectsBox; it never goes stale because the struct is
    /// immutable.
    /// </summary>
    private readonly double sweepLength;

    public BoundingSphere Sphere()
    {
        return sphere;
    }

    public Vector3D Sweep()
    {
        return sweep;
    }

    public double SweepLength()
    {
        return sweepLength;
    }

    public SweptSphere(Vector3D center, double radius, Vector3D sweep)
    {
        sphere = new BoundingSphere(center, radius);
        this.sweep = sweep;
        sweepLength = sweep.Length();
    }

    public SweptSphere(BoundingSphere sphere, Vector3D sweep)
    {
        this.sphere = sphere;
        this.sweep = sweep;
        sweepLength = sweep.Length();
    }

    public static SweptSphere Transform(SweptSphere sweptSphere, Matrix4x42 matrix)
    {
        // TransformNormal treats the sweep as a direction, so the matrix translation moves the
        // sphere but not the sweep.
        return new SweptSphere(BoundingSphere.Transform(sweptSphere.Sphere(), matrix), Vector3D.TransformNormal(sweptSphere.Sweep(), matrix));
    }

    /// <summary>
    /// Returns false when the intersector reports nothing or no hit is marked Intersects, setting
    /// destination to center plus sweep. Otherwise position and destination are rewritten to the
    /// slide response and true is returned, and results, if not null, receives one entry for the
    /// first hit.
    /// </summary>
    public bool ResolveCollision(ISweptSphereIntersector intersector, ref Vector3D position, ref Vector3D destination, Collection<SweepResult> results)
    {
        HitList hits = new HitList(true);
        // Pushing the intersector as the source key makes it the context of every hit it adds.
        object sourceKey = hits.PushSourceKey(intersector ?? throw new ArgumentNullException("intersector"));
        SweepIntersection first, second;
        try
        {
            if (!intersector.IntersectSweptSphere(this, hits))
            {
                destination = Sphere().GetCenter() + Sweep();
                return false;
            }
        }
        finally
        {
            // Runs in finally, so the key is popped even if the intersector throws.
            hits.PopSourceKey(sourceKey);
        }

        first = null;
        second = null;
        // Hits are taken in the order the intersector added them, not sorted, and only the first
        // two marked Intersects are kept.
        for (int i = 0; i < hits.Count(); i++)
        {
            if (hits.HitAt(i).Result() == RayBoxHit.Intersects)
            {
                if (first == null)
                {
                    first = hits.HitAt(i);
                }
                else
                {
                    second = hits.HitAt(i);
                    break;
                }
            }
        }

        if (first == null)
        {
            destination = Sphere().GetCenter() + Sweep();
            return false;
        }

        // Plane() throws unless the hit was added with a plane, so Intersects hits must come
        // through AddSweepHit. The new position sits 0.0001 off the plane along its normal.
        position = first.SweepPosition() + first.Plane().Normal * 0.0001;
        if (results != null)
        {
            object context = first.Context();
            object tag = first.Tag();
            // The record is rebuilt so its sweep position is the nudged one, with context and tag
            // carried over.
            first = new SweepIntersection(first.Point(), first.Distance(), position, first.Plane(), first.Face(), first.Result());
            first.SetContext(context);
            first.SetTag(tag);
            results.Add(new SweepResult(first, destination));
        }

        // A second hit within 1e-5 of the first's distance is a simultaneous contact such as a
        // corner and nudges the position off its plane too; a farther second hit is dropped.
        if (second != null && Math.Abs(first.Distance() - second.Distance()) < 1e-05)
        {
            position = position + second.Plane().Normal * 0.0001;
        }
        else
        {
            second = null;
        }

        if (second == null)
        {
            // One plane: the destination moves along the normal by radius + 0.0001 minus its plane
            // distance, so radius 0.5 and distance 0.1 give a push of 0.4001.
            double distance = first.Plane().DistanceTo(destination);
            destination = destination + (Sphere().GetRadius() + 0.0001 - distance) * first.Plane().Normal;
        }
        else
        {
            // Two planes: the destination's offset from the contact position is projected onto the
            // axis perpendicular to both contact directions, so motion continues only along the
            // crease.
            Vector3D origin = first.SweepPosition();
            Vector3D toFirst = first.Point() - origin;
            Vector3D toSecond = second.Point() - origin;
            Vector3D toDestination = destination - origin;
            Vector3D axis = Vector3D.Cross(ref toFirst, ref toSecond);
            axis.Normalize();
            double along = Vector3D.Dot(ref toDestination, ref axis);
            destination = origin + axis * along;
        }

        return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static bool SolveQuadratic(double a, double b, double c, out double root1, out double root2)
    {
        if (a == 0)
        {
            if (b == 0)
            {
                root1 = 0;
                root2 = 0;
                return c == 0;
            }

            root1 = -c / b;
            root2 = root1;
            return true;
        }

        double d = (b * b) - 4 * a * c;
        if (d < 0)
        {
            root1 = 0;
            root2 = 0;
            return false;
        }

        double distanceFromRoot = Math.Sqrt(d);
        root1 = (-b + distanceFromRoot) / (2 * a);
        root2 = (-b - distanceFromRoot) / (2 * a);
        return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static bool SolveQuadraticMin(double a, double b, double c, out double min)
    {
        bool result = SolveQuadratic(a, b, c, out double root1, out double root2);
        min = Math.Min(root1, root2);
        return result;
    }

    /// <summary>
    /// Solves |center + t*sweep - point|^2 = r^2, taking the smaller root as the moment the surface
    /// first reaches the point and accepting it only in [0,1]. A point already inside gives a
    /// negative smaller root and is rejected.
    /// </summary>
    public bool TryIntersectPoint(Vector3D point, out double t)
    {
        BoundingSphere sphere = Sphere();
        Vector3D offset = Vector3D.Subtract(sphere.GetCenter(), point);
        return SolveQuadraticMin(Vector3D.Dot(Sweep(), Sweep()), 2 * Vector3D.Dot(offset, Sweep()), Vector3D.Dot(ref offset, ref offset) - sphere.GetRadius() * sphere.GetRadius(), out t) && t >= 0 && t <= 1;
    }

    /// <summary>
    /// Classifies the sweep against the segment as Miss, Graze or Hit. sweepT is the sweep
    /// parameter of first contact with the line through the segment, and segmentT is where along
    /// the segment that contact lies, 0 at start and 1 at end.
    /// </summary>
    public SegmentHit IntersectSegment(Vector3D start, Vector3D end, out double sweepT, out double segmentT)
    {
        Vector3D center = Sphere().GetCenter();
        double radiusSq = Sphere().GetRadius() * Sphere().GetRadius();
        Vector3D direction = Sweep();
        Vector3D edge = end - start;
        Vector3D offset = Vector3D.Subtract(start, center);
        double edgeDotSweep = Vector3D.Dot(ref edge, ref direction);
        double edgeDotOffset = Vector3D.Dot(ref edge, ref offset);
        double edgeLengthSq = edge.LengthSq();
        // These give |edge|^2 times (r^2 minus squared distance from the moving center to the
        // line), so qa = -|edge x sweep|^2 and the quadratic is positive while the sphere overlaps
        // the line.
        double qa = edgeLengthSq * -direction.LengthSq() + edgeDotSweep * edgeDotSweep;
        double qb = edgeLengthSq * 2.0 * Vector3D.Dot(ref direction, ref offset) - 2.0 * edgeDotSweep * edgeDotOffset;
        double qc = edgeLengthSq * (radiusSq - offset.LengthSq()) + edgeDotOffset * edgeDotOffset;
        // No real root, as when the sweep is parallel to the segment so qa = qb = 0: the answer
        // rests on the start center's distance to the segment, and both parameters are 0.
        if (!SolveQuadratic(qa, qb, qc, out var t0, out var t1))
        {
            sweepT = 0.0;
            segmentT = 0.0;
            if (GeometryHelpers.DistanceSqPointToSegment(center, start, end, false) < radiusSq)
            {
                if (GeometryHelpers.DistanceSqPointToSegment(center, start, end, true) < radiusSq)
                {
                    return SegmentHit.Hit;
                }

                return SegmentHit.Graze;
            }

            return SegmentHit.Miss;
        }

        if (t0 > t1)
        {
            double swap = t0;
            t0 = t1;
            t1 = swap;
        }

        // The overlap interval [t0,t1] lies wholly before the sweep starts or after it ends.
        if (t1 <= 0.0 || t0 > 1.0)
        {
            sweepT = 0.0;
            segmentT = 0.0;
            return SegmentHit.Graze;
        }

        // Contact starts within the sweep, and it is a Hit only if the touching point falls within
        // the segment, segmentT in [0,1].
        if (t0 >= 0.0)
        {
            sweepT = t0;
            segmentT = (edgeDotSweep * sweepT - edgeDotOffset) / edgeLengthSq;
            if (segmentT >= 0.0 && segmentT <= 1.0)
            {
                return SegmentHit.Hit;
            }

            return SegmentHit.Graze;
        }

        // t0 < 0 < t1: the sphere already overlaps the line at the start, so sweepT is negative.
        sweepT = t0;
        segmentT = (edgeDotSweep * sweepT - edgeDotOffset) / edgeLengthSq;
        if (GeometryHelpers.DistanceSqPointToSegment(center, start, end, true) < radiusSq)
        {
            // With offset flipped to run from start to center, a non-negative dot of edge x
            // (center - start) with edge x sweep means the sweep heads away from the line (Graze);
            // otherwise toward it (Hit).
            offset.MultiplyBy(-1.0);
            Vector3D inward = Vector3D.Cross(edge, offset);
            Vector3D sweepNormal = Vector3D.Cross(edge, direction);
            if (Vector3D.Dot(inward, sweepNormal) >= 0.0)
            {
                return SegmentHit.Graze;
            }

            return SegmentHit.Hit;
        }

        return SegmentHit.Graze;
    }

    /// <summary>
    /// centerDistance is the center's signed distance from the plane for a unit normal, and
    /// approach is how fast the sweep moves along the normal; t0 and t1 are when the two faces of
    /// the sphere touch the plane. Fails if the sweep is parallel, both times exceed 1, neither is
    /// positive, or the sweep moves away from the side the center is on.
    /// </summary>
    public bool TryIntersectPlane(Plane3D plane, out double t)
    {
        BoundingSphere sphere = Sphere();
        Vector3D normal = plane.Normal;
        double centerDistance = Vector3D.Dot(normal, sphere.GetCenter()) - plane.D;
        double approach = Vector3D.Dot(normal, Sweep());
        if (approach == 0.0)
        {
            t = 0.0;
            return false;
        }

        double t0 = (sphere.GetRadius() - centerDistance) / approach;
        double t1 = (-sphere.GetRadius() - centerDistance) / approach;
        if (t0 > 1.0 && t1 > 1.0)
        {
            t = 0.0;
            return false;
        }

        if (t0 > 0.0 || t1 > 0.0)
        {
            if (Math.Sign(Vector3D.Dot(normal, Sweep())) == Math.Sign(plane.DistanceTo(sphere.GetCenter())))
            {
                t = 0.0;
                return false;
            }

            // Both times are clamped to [0,1] and the earlier kept: radius 1, center 3 in front,
            // sweep -4 along the normal give t0 = 0.5, t1 = 1, t = 0.5; a sphere already crossing
            // the plane gets 0.
            t = Math.Min(Math.Min(1.0, Math.Max(0.0, t0)), Math.Min(1.0, Math.Max(0.0, t1)));
            return true;
        }

        t = 0.0;
        return false;
    }

    /// <summary>
    /// Tries the face first and returns its t if the contact point lies inside the triangle. If the
    /// plane is never reached it fails without testing vertices or edges; otherwise it keeps the
    /// smallest t among the vertex tests and the edge tests that report Hit.
    /// </summary>
    public bool TryIntersectTriangle(Vector3D vertex0, Vector3D vertex1, Vector3D vertex2, out double t)
    {
        Plane3D plane = Plane3D.FromPoints(vertex0, vertex1, vertex2, true);
        if (TryIntersectPlane(plane, out t))
        {
            BoundingSphere sphere = Sphere();
            if (GeometryHelpers.IsPointInTriangle(sphere.GetCenter() - plane.Normal + t * Sweep(), vertex0, vertex1, vertex2))
            {
                return true;
            }
        }
        else
        {
            return false;
        }

        // double.MaxValue marks that no vertex or edge candidate has been found yet.
        t = double.MaxValue;
        if (TryIntersectPoint(vertex0, out var candidate))
        {
            t = candidate;
        }

        if (TryIntersectPoint(vertex1, out candidate) && candidate < t)
        {
            t = candidate;
        }

        if (TryIntersectPoint(vertex2, out candidate) && candidate < t)
        {
            t = candidate;
        }

        // Only Hit counts for edges; a Graze result is ignored.
        if (IntersectSegment(vertex0, vertex1, out candidate, out _) == SegmentHit.Hit && candidate < t)
        {
            t = candidate;
        }

        if (IntersectSegment(vertex1, vertex2, out candidate, out _) == SegmentHit.Hit && candidate < t)
        {
            t = candidate;
        }

        if (IntersectSegment(vertex2, vertex0, out candidate, out _) == SegmentHit.Hit && candidate < t)
        {
            t = candidate;
        }

        return t != double.MaxValue;
    }

    /// <summary>
    /// Grows the box by the radius on every axis and casts the center along the sweep, passing when
    /// the ray meets the grown box closer than the sweep length. The grown box includes its
    /// corners, so the test can pass near a corner without true contact. A zero sweep reduces to
    /// whether the center lies inside.
    /// </summary>
    public bool IntersectsBox(BoundingBox3D box)
    {
        BoundingSphere sphere = Sphere();
        double radius = sphere.GetRadius();
        BoundingBox3D expanded = new BoundingBox3D(new Vector3D(box.Min.X - radius, box.Min.Y - radius, box.Min.Z - radius), new Vector3D(box.Max.X + radius, box.Max.Y + radius, box.Max.Z + radius));
        if (SweepLength() > 0.0)
        {
            Ray3D ray = new Ray3D(sphere.GetCenter(), Sweep());
            Vector3D intersectionPoint;
            return GeometryHelpers.RayBoxIntersect(ray, expanded, out intersectionPoint) != RayBoxHit.None && Vector3D.DistanceSq(ref ray.Origin, ref intersectionPoint) < SweepLength() * SweepLength();
        }

        return expanded.ContainsPoint(sphere.GetCenter());
    }

    public override string ToString()
    {
        return string.Format("{{Sphere={0},Sweep={1}}}", Sphere(), Sweep());
    }

    public override bool Equals(object obj)
    {
        if (obj is SweptSphere other)
        {
            return Equals(other);
        }

        return false;
    }

    public bool Equals(SweptSphere other)
    {
        if (Sphere().Equals(other.Sphere()) && Sweep().Equals(other.Sweep()))
        {
            return SweepLength() == other.SweepLength();
        }
        return false;
    }

    public override int GetHashCode()
    {
        // Uses the same three parts that Equals compares, so equal values hash alike.
        return Sphere().GetHashCode() ^ Sweep().GetHashCode() ^ SweepLength().GetHashCode();
    }

    public static bool operator ==(SweptSphere a, SweptSphere b)
    {
        return a.Equals(b);
    }

    public static bool operator !=(SweptSphere a, SweptSphere b)
    {
        return !a.Equals(b);
    }
}
