/// <summary>
/// Options of a <see cref="BlockCache"/>: the cache, where its archive lies and which data index and owner it reads.
/// </summary>
internal class Config
{
    public string PackageName { get; set; }

    public bool UsePool { get; set; }

    public bool IsCompressed { get; set; }

    public long FileOffset { get; set; }

    public long ArchiveSize { get; set; }

    public long TerrainFileOffset { get; set; }

    public long TerrainArchiveSize { get; set; }

    public bool UseDataIndex { get; set; }

    public int IndexVersion { get; set; }

    public int OwnerId { get; set; }

    public string CustomUrl { get; set; }

    private int concurrencyLevel;

    public void SetConcurrencyLevel(int value)
    {
        concurrencyLevel = value;
    }
}
