/*
 * Holds one contact found by a swept or ray test: the contact point, its distance, where the
 * moving object sat at contact, a face index, the box-hit result and optionally the contact plane.
 * Context and tag are the only mutable parts; HitList fills context from its current source key
 * and tag is free for callers. Records compare by distance so a list of them can be sorted nearest
 * first.
 */
using Microsoft.Geospatial.VectorMath;
using System;

internal class SweepIntersection : IComparable<SweepIntersection>, IComparable
{
    private readonly Plane3D plane;
    /// <summary>
    /// False for records built without a plane, which makes Plane() throw rather than return the
    /// default plane.
    /// </summary>
    private readonly bool hasPlane;
    private readonly Vector3D point;
    private readonly double distance;
    private readonly Vector3D sweepPosition;
    private readonly int face;
    private readonly RayBoxHit result;
    private object context;
    private object tag;
    public Vector3D Point() => point;
    public double Distance() => distance;
    public Vector3D SweepPosition() => sweepPosition;
    public Plane3D Plane()
    {
        if (!hasPlane)
        {
            throw new NotSupportedException();
        }

        return plane;
    }
    public int Face() => face;
    public RayBoxHit Result() => result;
    public object Context() => context;
    internal void SetContext(object value) => context = value;
    public object Tag() => tag;
    public void SetTag(object value) => tag = value;

    public SweepIntersection(Vector3D point, double distance, Vector3D sweepPosition, int face, RayBoxHit result)
    {
        this.point = point;
        this.distance = distance;
        this.sweepPosition = sweepPosition;
        plane = default(Plane3D);
        this.face = face;
        this.result = result;
    }

    public SweepIntersection(Vector3D point, double distance, Vector3D sweepPosition, Plane3D plane, int face, RayBoxHit result)
    {
        this.point = point;
        this.distance = distance;
        this.sweepPosition = sweepPosition;
        this.plane = plane;
        hasPlane = true;
        this.face = face;
        this.result = result;
    }

    public override string ToString()
    {
        return string.Format("{{Result={0},Face={1},Distance={2},Tag={3},SweepPosition={4}}}", Result(), Face(), Distance(), Tag(), SweepPosition());
    }

    public int CompareTo(SweepIntersection other)
    {
        if (other == null)
        {
            throw new ArgumentNullException("other");
        }

        // Compares squared distances, which keeps the order of non-negative distances but ranks
        // negative ones by magnitude: 3 against -4 gives 9 - 16 < 0, so 3 sorts first.
        double difference = Distance() * Distance() - other.Distance() * other.Distance();
        if (difference > 0.0)
        {
            return 1;
        }

        if (difference < 0.0)
        {
            return -1;
        }

        return 0;
    }

    public int CompareTo(object obj)
    {
        // Anything that is not a SweepIntersection, null included, ranks after this record.
        if (!(obj is SweepIntersection other))
        {
            return -1;
        }

        return CompareTo(other);
    }
}
