using System;

/// <summary>
/// How a coverage quadtree is encoded (stored in the <see cref="TileHeader"/>).
/// </summary>
[Flags]
internal enum EncodingMode : byte
{
    /// <summary>Every split node carries its leaf count and byte size.</summary>
    SerializedSize = 0,

    /// <summary>Child level bits implied by the parent are stripped.</summary>
    Packed = 4,
}

internal static class HeaderFlagExtensions
{
    /// <summary>The byte size of a split node is omitted.</summary>
    public static bool IsFlagA(EncodingMode mode)
    {
        return ((byte)mode & 1) != 0;
    }

    /// <summary>The leaf count (data offset) of a split node is omitted.</summary>
    public static bool IsFlagB(EncodingMode mode)
    {
        return ((byte)mode & 2) != 0;
    }

    /// <summary>Bits implied by the parent are stripped from the children.</summary>
    public static bool IsFlagC(EncodingMode mode)
    {
        return (mode & EncodingMode.Packed) != 0;
    }
}
