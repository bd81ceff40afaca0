/// <summary>
/// How the decoders are loaded: the default variant, or the compact one used on iOS.
/// </summary>
public enum ChunkOptions
{
    Default = 0,
    Compact = 1
}
