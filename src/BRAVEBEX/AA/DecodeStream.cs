using System;

/// <summary>
/// Zstandard frame decoder, backed by ZstdSharp.
/// </summary>
internal sealed class DecodeStream : IDisposable
{
    private readonly ZstdSharp.Decompressor decompressor = new ZstdSharp.Decompressor();

    public DecodeStream(DecoderOptions options)
    {
    }

    /// <summary>Returns the content size written in the frame header.</summary>
    public static ulong egx(ArraySegment<byte> source, ChunkOptions options)
    {
        return ZstdSharp.Decompressor.GetDecompressedSize(source);
    }

    /// <summary>Decodes a frame into a new native buffer sized from the frame header.</summary>
    public NativeBuffer Decode(ArraySegment<byte> source)
    {
        NativeBuffer buffer = new NativeBuffer((int)ZstdSharp.Decompressor.GetDecompressedSize(source));
        try
        {
            unsafe
            {
                decompressor.Unwrap(source, new Span<byte>((void*)(IntPtr)buffer, buffer.GetSize()));
            }
            return buffer;
        }
        catch
        {
            buffer.Dispose();
            throw;
        }
    }

    /// <summary>Decodes a frame into the destination and returns the number of bytes written.</summary>
    public int eha(ArraySegment<byte> source, ArraySegment<byte> destination, bool p2)
    {
        return decompressor.Unwrap(source, destination);
    }

    public void Dispose()
    {
        decompressor.Dispose();
    }
}
