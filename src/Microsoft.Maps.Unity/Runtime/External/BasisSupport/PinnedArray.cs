using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Pins a managed array while native code reads it, from an element offset on.
/// </summary>
internal sealed class PinnedArray<T> : IDisposable
{
    private readonly T[] array;
    private readonly int offset;
    private GCHandle handle;

    public PinnedArray(T[] array, int offset)
    {
        this.array = array;
        this.offset = offset;
        handle = GCHandle.Alloc(array, GCHandleType.Pinned);
    }

    /// <summary>
    /// Gets the number of bytes from the offset to the end of the array.
    /// </summary>
    public int GetLength()
    {
        return (array.Length - offset) * Unsafe.SizeOf<T>();
    }

    public static explicit operator nint(PinnedArray<T> pinned)
    {
        return pinned.handle.AddrOfPinnedObject() + pinned.offset * Unsafe.SizeOf<T>();
    }

    public void Dispose()
    {
        if (handle.IsAllocated)
        {
            handle.Free();
        }
    }
}
