using System.Collections.Generic;

/// <summary>
/// A cached V8 section: the grid chunks' bytes laid end to end, and the header entry of each chunk (grid id, size, schema).
/// </summary>
internal sealed class DataSection
{
    private readonly byte[] data;
    private readonly IList<FullChunkHeaderList> entries;

    public DataSection(byte[] data, IList<FullChunkHeaderList> entries)
    {
        this.data = data;
        this.entries = entries;
    }

    /// <summary>The position in <see cref="GetData"/> where the first chunk starts.</summary>
    public int GetCount()
    {
        return 0;
    }

    public IEnumerable<FullChunkHeaderList> GetEntries()
    {
        return entries;
    }

    public byte[] GetData()
    {
        return data;
    }

    public long GetSerializedSize()
    {
        return data.LongLength;
    }
}
