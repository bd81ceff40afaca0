using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Geospatial.VectorMath;

/// <summary>
/// Little-endian reader over a pinned byte array or a <see cref="NativeBuffer"/>.
/// </summary>
internal sealed unsafe class NativeReader : IDisposable
{
    private readonly byte* data;
    private readonly int length;
    private int position;
    private GCHandle handle;

    private NativeReader(byte* data, int length, GCHandle handle)
    {
        this.data = data;
        this.length = length;
        this.handle = handle;
    }

    public static NativeReader FromArray(byte[] bytes)
    {
        GCHandle pinned = GCHandle.Alloc(bytes, GCHandleType.Pinned);
        return new NativeReader((byte*)pinned.AddrOfPinnedObject(), bytes.Length, pinned);
    }

    public static NativeReader FromNative(NativeBuffer buffer)
    {
        return new NativeReader((byte*)(IntPtr)buffer, buffer.GetSize(), default(GCHandle));
    }

    private byte* Take(int count)
    {
        if (count > length - position)
        {
            throw new EndOfStreamException();
        }
        byte* current = data + position;
        position += count;
        return current;
    }

    public byte ReadByte() { return *Take(1); }
    public ushort ReadUInt16() { return *(ushort*)Take(2); }
    public uint ReadUInt32() { return *(uint*)Take(4); }
    public ulong ReadUInt64() { return *(ulong*)Take(8); }
    public float ReadSingle() { return *(float*)Take(4); }
    public double ReadDouble() { return *(double*)Take(8); }

    /// <summary>Reads NUL-terminated UTF-8 text.</summary>
    public string ReadString()
    {
        int start = position;
        while (*Take(1) != 0)
        {
        }
        return Encoding.UTF8.GetString(data + start, position - start - 1);
    }

    public void ReadBytes(byte[] target)
    {
        Marshal.Copy((IntPtr)Take(target.Length), target, 0, target.Length);
    }

    public void ReadBuffer(NativeBuffer target)
    {
        Buffer.MemoryCopy(Take(target.GetSize()), (void*)(IntPtr)target, target.GetSize(), target.GetSize());
    }

    public void Skip(int count)
    {
        Take(count);
    }

    public Vector3F ReadVector3()
    {
        return new Vector3F(ReadSingle(), ReadSingle(), ReadSingle());
    }

    public Vector3D ReadVector3D()
    {
        return new Vector3D(ReadDouble(), ReadDouble(), ReadDouble());
    }

    public Vector2F ReadVector2()
    {
        return new Vector2F(ReadSingle(), ReadSingle());
    }

    public void Dispose()
    {
        if (handle.IsAllocated)
        {
            handle.Free();
        }
    }
}
