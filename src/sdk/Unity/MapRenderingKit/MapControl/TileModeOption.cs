/// <summary>
/// Coordinate space the meshes of a <see cref="TileImageryClient"/> are given in: Unity's left-handed space by default.
/// </summary>
internal enum TileModeOption
{
    Default,
    RightHanded,
}
