/// <summary>
/// Target texture formats of the Basis transcoder; the value is passed to BASIS_Transcode.
/// The numbers follow Basis Universal's transcoder texture formats.
/// </summary>
internal enum BasisFormat
{
    Etc1 = 0,
    Etc2 = 1,
    Bc1 = 2,
    Dxt5 = 3,
    Bc7 = 6,
    Pvrtc14_4BppRgba = 9,
    Astc4x4 = 10,
    Atc = 11,
    Rgba32 = 13,
    Rgb565 = 14,

    /// <summary>2 bits per pixel PVRTC1; Basis Universal has no number for it, so it comes after its list.</summary>
    Pvrtc14_2BppRgba = 22
}
