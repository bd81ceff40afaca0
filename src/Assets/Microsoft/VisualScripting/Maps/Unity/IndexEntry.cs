/// <summary>
/// A row of the entity lookup table: the position key, the entity's tile id and its ordinal.
/// </summary>
internal sealed class IndexEntry
{
    private readonly long key;
    private readonly int length;
    private readonly int index;

    public IndexEntry(long key, int length, int index)
    {
        this.key = key;
        this.length = length;
        this.index = index;
    }

    public long GetKey()
    {
        return key;
    }

    public int GetLength()
    {
        return length;
    }

    public int GetIndex()
    {
        return index;
    }
}
