using System.Collections.Generic;

/// <summary>
/// A part of the entity lookup table, sorted by position key.
/// </summary>
internal sealed class EntryList
{
    /// <summary> Bytes of a row: an 8-byte key and two 4-byte values. </summary>
    private const int EntrySize = 16;

    private readonly List<IndexEntry> entries;

    public EntryList(List<IndexEntry> entries)
    {
        this.entries = entries;
    }

    public List<IndexEntry> GetEntries()
    {
        return entries;
    }

    public long GetByteSize()
    {
        return (long)entries.Count * EntrySize;
    }
}
