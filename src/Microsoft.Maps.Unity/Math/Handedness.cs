/// <summary>
/// The handedness of a coordinate system, which decides the winding of triangles.
/// </summary>
internal enum Handedness
{
    RightHanded,
    LeftHanded
}
