/// <summary>
/// Options of a <see cref="DecodeStream"/>.
/// </summary>
internal sealed class DecoderOptions
{
    private readonly ChunkOptions options;

    public DecoderOptions(ChunkOptions options)
    {
        this.options = options;
    }

    public ChunkOptions GetOptions()
    {
        return options;
    }
}
