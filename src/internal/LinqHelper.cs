/*
 * Provides three read-only IList adapters, each exposing a window of a larger store described by a
 * Segment. Each one maps local index i to Segment.Offset() + i. ChunkList builds a fresh view
 * object over a TList source on each access, and RangeList reads straight from another IList.
 * StringSegmentList reads a run of Segments and turns each one into a string cut from a shared
 * char array. Count comes from the Segment, enumeration and CopyTo go through the indexer, and
 * every mutating member throws NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Items are not stored; each read creates a new T and points it at a row of the source, so two
/// reads of the same index give two separate objects.
/// </summary>
internal class ChunkList<T, TList> : IList<T>
    where T : ViewBase<TList>, new()
    where TList : MessageBase
{
    /// <summary>
    /// Segment is a struct, so this field keeps its own copy, and later changes to the caller's
    /// segment do not move this window.
    /// </summary>
    private Segment Segment;

    public ChunkList(TList listBase, Segment segment)
    {
        Source = listBase;
        Segment = segment;
    }

    public int SourceCount()
    {
        return Source.GetCount();
    }

    public T this[int index]
    {
        get
        {
            // Only the window bounds are checked here, so the segment passed in must lie inside
            // the source rows.
            if (index < 0 || index >= Count)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            T item = new T();
            item.Init(Source, Segment.Offset() + index);
            return item;
        }
        set
        {
            throw new NotSupportedException();
        }
    }

    public TList Source { get; private set; }

    public int Count => Segment.Count();

    public bool IsReadOnly => true;

    public IEnumerator<T> GetEnumerator()
    {
        for (int i = 0; i < Count; ++i)
        {
            yield return this[i];
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }

    public int IndexOf(T item)
    {
        if (item == null)
        {
            throw new ArgumentNullException(nameof(item));
        }

        // Locates the item by the row number it reports rather than by comparing objects, so any
        // view of a row inside the window matches. With offset 10 and Count 5, row 12 gives 2 and
        // row 15 gives -1.
        int index = item.GetRowIndex() - Segment.Offset();
        if (index < 0 || index >= Count)
        {
            return -1;
        }

        return index;
    }

    public bool Contains(T item)
    {
        if (item == null)
        {
            throw new ArgumentNullException(nameof(item));
        }

        return -1 != IndexOf(item);
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
        if (array == null)
        {
            throw new ArgumentNullException(nameof(array));
        }

        // The whole window must fit: copying 5 items at arrayIndex 3 needs an array of at least 8.
        if (arrayIndex < 0 || arrayIndex + Count > array.Length)
        {
            throw new ArgumentOutOfRangeException(nameof(arrayIndex));
        }

        for (var i = 0; i < Count; i++)
        {
            array[arrayIndex + i] = this[i];
        }
    }

    public override string ToString()
    {
        return $"{nameof(Count)}: {Count}";
    }

    /// <summary>
    /// Enumerates through the indexer, so every element of the array is a newly created view.
    /// </summary>
    internal T[] ToItemArray => this.ToArray();

    // Not implemented, read-only access.
    public void Insert(int index, T item)
    {
        throw new NotSupportedException();
    }

    public void RemoveAt(int index)
    {
        throw new NotSupportedException();
    }

    public void Add(T item)
    {
        throw new NotSupportedException();
    }

    public void Clear()
    {
        throw new NotSupportedException();
    }

    public bool Remove(T item)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// Uses the same window mapping over an ordinary list; elements are read from the list on each
/// access, so later changes to the list show through.
/// </summary>
internal class RangeList<T> : IList<T>
{
    private IList<T> List;
    private Segment Segment;

    public RangeList(IList<T> list, Segment segment)
    {
        List = list;
        Segment = segment;
    }

    public T this[int index]
    {
        get
        {
            if (index < 0 || index >= Count)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            return List[Segment.Offset() + index];
        }
        set
        {
            throw new NotSupportedException();
        }
    }

    public int Count => Segment.Count();

    public bool IsReadOnly => true;

    public IEnumerator<T> GetEnumerator()
    {
        for (int i = 0; i < Count; ++i)
        {
            yield return this[i];
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
        if (array == null)
        {
            throw new ArgumentNullException(nameof(array));
        }

        if (arrayIndex < 0 || arrayIndex + Count > array.Length)
        {
            throw new ArgumentOutOfRangeException(nameof(arrayIndex));
        }

        for (var i = 0; i < Count; i++)
        {
            array[arrayIndex + i] = this[i];
        }
    }

    public override string ToString()
    {
        return $"{nameof(Count)}: {Count}";
    }

    internal T[] ToItemArray => this.ToArray();

    /// <summary>
    /// Searching is not supported, unlike in ChunkList, whose items carry their own row index.
    /// </summary>
    public int IndexOf(T item)
    {
        throw new NotSupportedException();
    }

    public bool Contains(T item)
    {
        throw new NotSupportedException();
    }

    // Not implemented, read-only access.
    public void Insert(int index, T item)
    {
        throw new NotSupportedException();
    }

    public void RemoveAt(int index)
    {
        throw new NotSupportedException();
    }

    public void Add(T item)
    {
        throw new NotSupportedException();
    }

    public void Clear()
    {
        throw new NotSupportedException();
    }

    public bool Remove(T item)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// chunk selects a run of entries in chunkList, and each entry is an offset and length into
/// charArray. For example, with charArray "abcdef", entries (0,2), (2,3), (5,1) and chunk (1,2),
/// Count is 2, item 0 is "cde" and item 1 is "f".
/// </summary>
internal class StringSegmentList : IList<string>
{
    private readonly IList<Segment> chunkList;
    private readonly char[] charArray;
    private Segment chunk;

    public StringSegmentList(IList<Segment> chunkList, char[] charArray, Segment chunk)
    {
        this.chunkList = chunkList;
        this.charArray = charArray;
        this.chunk = chunk;
    }

    public string this[int index]
    {
        get
        {
            if (index < 0 || index >= Count)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            // Takes two lookups: the window picks the entry, then the entry picks the characters.
            // A new string is allocated on every read.
            Segment chunk = chunkList[index + this.chunk.Offset()];
            return new string(charArray, chunk.Offset(), chunk.Count());
        }
        set
        {
            throw new NotSupportedException();
        }
    }

    public int Count => chunk.Count();

    public bool IsReadOnly => true;

    public IEnumerator<string> GetEnumerator()
    {
        for (int i = 0; i < Count; ++i)
        {
            yield return this[i];
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }

    public void CopyTo(string[] array, int arrayIndex)
    {
        if (array == null)
        {
            throw new ArgumentNullException(nameof(array));
        }

        if (arrayIndex < 0 || arrayIndex + Count > array.Length)
        {
            throw new ArgumentOutOfRangeException(nameof(arrayIndex));
        }

        for (var i = 0; i < Count; i++)
        {
            array[arrayIndex + i] = this[i];
        }
    }

    public override string ToString()
    {
        return $"{nameof(Count)}: {Count}";
    }

    /// <summary>
    /// Builds every string of the window at once through the enumerator.
    /// </summary>
    internal string[] ToStringArray => this.ToArray();

    public int IndexOf(string item)
    {
        throw new NotSupportedException();
    }

    public bool Contains(string item)
    {
        throw new NotSupportedException();
    }

    public void Insert(int index, string item)
    {
        throw new NotSupportedException();
    }

    public void RemoveAt(int index)
    {
        throw new NotSupportedException();
    }

    public void Add(string item)
    {
        throw new NotSupportedException();
    }

    public void Clear()
    {
        throw new NotSupportedException();
    }

    public bool Remove(string item)
    {
        throw new NotSupportedException();
    }
}
