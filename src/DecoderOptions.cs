/// <summary>
/// Options of a <see cref="DecodeStream"/>: the load option of the decoder, which the managed Zstandard decoder does not need.
/// </summary>
internal sealed class DecoderOptions
{
    private readonly ChunkOptions options;

    public DecoderOptions(ChunkOptions options)
    {
        this.options = options;
    }
}
