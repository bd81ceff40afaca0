using System;

/// <summary>
/// Represents a view on an integer array that can be
/// iterated via an indexer with an adjustable offset.
/// </summary>
internal class IntSegment
{
    /// <summary>
    /// The array.
    /// </summary>
    private int[] array;

    /// <summary>
    /// The offset in the array.
    /// </summary>
    private uint offset;

    #region Properties

    /// <summary>
    /// Gets or sets the array.
    /// </summary>
    internal int[] Values
    {
        get => array;
        // Null is rejected, so array is never null once a constructor has run.
        set => array = value ?? throw new ArgumentNullException(nameof(value));
    }

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="IntSegment"/> class.
    /// </summary>
    /// <param name="capacity">The capacity.</param>
    /// <param name="offset">The offset.</param>
    internal IntSegment(int capacity, int offset)
    {
        // This segment gets a fresh zero-filled array.
        Values = new int[capacity];
        // The offset is stored unsigned; every access adds the index to it.
        this.offset = (uint)offset;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="IntSegment"/> class.
    /// </summary>
    /// <param name="array">The array.</param>
    /// <param name="offset">The offset.</param>
    internal IntSegment(int[] array, int offset)
    {
        Values = array;
        this.offset = (uint)offset;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="IntSegment"/> class that shares the array of another segment.
    /// </summary>
    /// <param name="offsetSource">The offset source.</param>
    /// <param name="offset">The offset.</param>
    internal IntSegment(IntSegment offsetSource, int offset)
    {
        // The array is shared rather than copied, so writes through either segment are visible
        // through both.
        Values = offsetSource.Values;
        // Offsets accumulate, so a source at offset 4 plus 3 gives 7.
        this.offset = offsetSource.offset + (uint)offset;
    }

    /// <summary>
    /// Advances the offset.
    /// </summary>
    /// <param name="offset">The offset.</param>
    internal void Advance(int offset)
    {
        // Unsigned addition wraps, so a negative value moves back. For example, offset 7 advanced
        // by -2 becomes 5.
        this.offset += (uint)offset;
    }

    /// <summary>
    /// Gets the value at the index past the offset.
    /// </summary>
    internal int Get(uint index) => array[this.offset + index];

    /// <summary>
    /// Sets the value at the index past the offset.
    /// </summary>
    internal void Set(uint index, int value) => array[this.offset + index] = value;

    #region Indexers

    /// <summary>
    /// Gets or sets the indexer.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <returns></returns>
    internal int this[uint index]
    {
        // The index is relative to the current offset, and the runtime still bounds-checks the
        // sum.
        get => array[this.offset + index];
        set => array[this.offset + index] = value;
    }

    /// <summary>
    /// Gets the offset.
    /// </summary>
    internal int Offset => (int)this.offset;
    #endregion
}
