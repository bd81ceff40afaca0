/// <summary>
/// Something a <see cref="SweptSphere"/> can collide with.
/// </summary>
internal interface ISweptSphereIntersector
{
    /// <summary>Adds the hits of the sweep to the list; returns whether there were any.</summary>
    bool IntersectSweptSphere(SweptSphere sphere, HitList hits);
}
