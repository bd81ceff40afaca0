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

    /// <summary>Whether the frame's header states its content size.</summary>
    private static unsafe bool HasContentSize(ArraySegment<byte> frame)
    {
        fixed (byte* p = frame.AsSpan())
        {
            return ZstdSharp.Unsafe.Methods.ZSTD_getFrameContentSize(p, (nuint)frame.Count) != ulong.MaxValue; // ZSTD_CONTENTSIZE_UNKNOWN
        }
    }

    /// <summary>Decodes a frame whose header does not state its content size, by streaming it.</summary>
    private static byte[] DecodeUnsized(ArraySegment<byte> frame)
    {
        using var decoded = new System.IO.MemoryStream();
        using (var stream = new ZstdSharp.DecompressionStream(new System.IO.MemoryStream(frame.Array, frame.Offset, frame.Count)))
        {
            stream.CopyTo(decoded);
        }
        return decoded.ToArray();
    }

    /// <summary>Returns the content size of the first frame: from its header, or by decoding it when the header does not state it.</summary>
    public static ulong GetDecompressedSize(ArraySegment<byte> source, ChunkOptions options)
    {
        source = Frame(source);
        return HasContentSize(source) ? ZstdSharp.Decompressor.GetDecompressedSize(source) : (ulong)DecodeUnsized(source).Length;
    }

    /// <summary>Decodes the first frame into a new native buffer of its content size.</summary>
    public NativeBuffer Decode(ArraySegment<byte> source)
    {
        source = Frame(source);
        byte[] unsized = HasContentSize(source) ? null : DecodeUnsized(source);
        NativeBuffer buffer = new NativeBuffer(unsized?.Length ?? (int)ZstdSharp.Decompressor.GetDecompressedSize(source));
        try
        {
            unsafe
            {
                var destination = new Span<byte>((void*)(IntPtr)buffer, buffer.GetSize());
                if (unsized != null)
                {
                    unsized.CopyTo(destination);
                }
                else
                {
                    decompressor.Unwrap(source, destination);
                }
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
    public int DecodeTo(ArraySegment<byte> source, ArraySegment<byte> destination, bool p2)
    {
        return decompressor.Unwrap(Frame(source), destination);
    }

    public void Dispose()
    {
        decompressor.Dispose();
    }
}
