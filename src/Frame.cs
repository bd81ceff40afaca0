using System;

/// <summary>
/// A texture frame of a model: its kind, flags, body bytes and an optional bit mask, held in native memory.
/// </summary>
internal sealed class Frame : IDisposable
{
    public enum FrameFlags : byte
    {
        None = 0,
        /// <summary>The frame carries a bit mask after its body.</summary>
        Masked = 4
    }

    public enum FrameKind : byte
    {
        /// <summary>A block-compressed texture read by TextureDecoder.</summary>
        Texture = 0,
        /// <summary>A Basis Universal texture.</summary>
        Basis = 1
    }

    private readonly FrameFlags flags;
    private readonly FrameKind kind;
    private readonly NativeBuffer body;
    private readonly NativeBuffer mask;

    public Frame(FrameFlags flags, FrameKind kind, NativeBuffer body, NativeBuffer mask)
    {
        this.flags = flags;
        this.kind = kind;
        this.body = body;
        this.mask = mask;
    }

    public FrameFlags GetFlags()
    {
        return flags;
    }

    public FrameKind GetFrameKind()
    {
        return kind;
    }

    public NativeBuffer GetBody()
    {
        return body;
    }

    public byte[] GetBodyBytes()
    {
        return body.ToArray();
    }

    /// <summary>The mask bytes, or null when the frame has none.</summary>
    public byte[] GetExtraBytes()
    {
        return mask?.ToArray();
    }

    public void Dispose()
    {
        body?.Dispose();
        mask?.Dispose();
    }
}
