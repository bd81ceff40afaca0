/// <summary>
/// The compression found by <see cref="PayloadDecoder.DecodeWithMethod"/> from a payload's tag byte.
/// </summary>
internal enum CompressionMethod
{
    Uncompressed = 2,
    Streamed = 4,
    Lzma = 128
}
