/// <summary>
/// The format of a cache's data.
/// </summary>
internal enum ChunkFormat
{
    V8,
    Binary
}
