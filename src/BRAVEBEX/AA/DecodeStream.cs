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

    /// <summary>Returns the source cut to its first frame.</summary>
    private static unsafe ArraySegment<byte> Frame(ArraySegment<byte> source)
    {
        fixed (byte* p = source.AsSpan())
        {
            nuint size = ZstdSharp.Unsafe.Methods.ZSTD_findFrameCompressedSize(p, (nuint)source.Count);
            return ZstdSharp.Unsafe.Methods.ZSTD_isError(size) ? source : source.Slice(0, (int)size);
        }
    }

    /// <summary>Returns the content size of the first frame: from its header, or by decoding it when the header does not state it.</summary>
    public static unsafe ulong egx(ArraySegment<byte> source, ChunkOptions options)
    {
        source = Frame(source);
        fixed (byte* p = source.AsSpan())
        {
            if (ZstdSharp.Unsafe.Methods.ZSTD_getFrameContentSize(p, (nuint)source.Count) != ulong.MaxValue) // ZSTD_CONTENTSIZE_UNKNOWN
            {
                return ZstdSharp.Decompressor.GetDecompressedSize(source);
            }
        }
        using var decoded = new System.IO.MemoryStream();
        using (var stream = new ZstdSharp.DecompressionStream(new System.IO.MemoryStream(source.Array, source.Offset, source.Count)))
        {
            stream.CopyTo(decoded);
        }
        return (ulong)decoded.Length;
    }

    /// <summary>Decodes the first frame into a new native buffer of its content size.</summary>
    public NativeBuffer Decode(ArraySegment<byte> source)
    {
        source = Frame(source);
        NativeBuffer buffer = new NativeBuffer((int)egx(source, default));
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

    /// <summary>Decodes the first frame into the destination and returns the number of bytes written.</summary>
    public int eha(ArraySegment<byte> source, ArraySegment<byte> destination, bool p2)
    {
        return decompressor.Unwrap(Frame(source), destination);
    }

    public void Dispose()
    {
        decompressor.Dispose();
    }
}
