/// <summary>
/// Raw LZMA stream decoder (SetDecoderProperties, Code), backed by SharpCompress's managed LZMA decoder.
/// </summary>
internal sealed class LzmaDecoder : SharpCompress.Compressors.LZMA.Decoder
{
}
