/// <summary>
/// How a ray meets an axis-aligned box.
/// </summary>
internal enum RayBoxHit
{
    None,
    Inside,
    Intersects
}
