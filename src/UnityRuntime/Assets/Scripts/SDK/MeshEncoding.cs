/// <summary>
/// The encoding of a model tile's texture.
/// </summary>
internal enum MeshEncoding
{
    Dxt1,
    Dxt5,
    Etc1,
    Etc2,
    Atc,
    Pvrtc,
    Astc,
    Basis,
    Jpeg,
    Rgb24,
    Rgb565,
    RFloat
}
