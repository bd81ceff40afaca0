using System;
using System.Runtime.InteropServices;

/// <summary>
/// A block of unmanaged memory owned by this object and freed on Dispose.
/// </summary>
internal sealed class NativeBuffer : IDisposable
{
    private IntPtr pointer;
    private readonly int size;

    public NativeBuffer(int size)
    {
        this.size = size;
        pointer = Marshal.AllocHGlobal(Math.Max(size, 1));
    }

    ~NativeBuffer()
    {
        Dispose();
    }

    public int GetSize()
    {
        return size;
    }

    /// <summary>Whether the memory has been freed.</summary>
    public bool GetReleased()
    {
        return pointer == IntPtr.Zero;
    }

    public byte GetByte(int index)
    {
        return Marshal.ReadByte(pointer, index);
    }

    public byte[] ToArray()
    {
        byte[] array = new byte[size];
        Marshal.Copy(pointer, array, 0, size);
        return array;
    }

    public static explicit operator IntPtr(NativeBuffer buffer)
    {
        return buffer.pointer;
    }

    public void Dispose()
    {
        if (pointer != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(pointer);
            pointer = IntPtr.Zero;
        }
        GC.SuppressFinalize(this);
    }
}
