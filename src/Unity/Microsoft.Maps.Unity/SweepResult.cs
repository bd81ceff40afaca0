/*
 * Pairs the intersection that stopped a sweep with the destination the sweep was heading for when
 * that contact was found; SweptSphere.ResolveCollision adds one for the first contact it resolves.
 * Both values are fixed at construction.
 */
using Microsoft.Geospatial.VectorMath;

internal class SweepResult
{
    private readonly SweepIntersection intersection;

    private readonly Vector3D destination;

    public SweepIntersection Intersection()
    {
        return intersection;
    }

    public Vector3D Destination()
    {
        return destination;
    }

    public SweepResult(SweepIntersection intersection, Vector3D destination)
    {
        this.intersection = intersection;
        this.destination = destination;
    }

    public override string ToString()
    {
        return string.Format("{{Intersection={0},Destination={1}}}", Intersection(), Destination());
    }
}
