using System.Collections.Generic;

/// <summary>
/// Orders entity lookup rows by their position key.
/// </summary>
internal sealed class EntryComparer : IComparer<IndexEntry>
{
    public int Compare(IndexEntry x, IndexEntry y)
    {
        return x.GetKey().CompareTo(y.GetKey());
    }
}
