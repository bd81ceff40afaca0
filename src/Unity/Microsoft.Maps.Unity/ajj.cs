/// <summary>
/// Something a <see cref="SweptSphere"/> can collide with.
/// </summary>
internal interface ajj
{
    /// <summary>Adds the hits of the sweep to the list; returns whether there were any.</summary>
    bool __nd69d982d7d7c644614787bca(SweptSphere sphere, HitList hits);
}
