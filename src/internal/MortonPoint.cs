/*
 * Packs a pair of 32-bit coordinates into a 64-bit Morton code and unpacks it again; it is the
 * 64-bit counterpart of GridCell, with one more spreading step in each direction. X sits in the
 * even bits and Y in the odd bits, so the ulong constructor and ToMortonCode are inverses for
 * every pair of uint values. Equality, hashing and arithmetic work on the two coordinates
 * directly.
 */
using System;

internal readonly struct MortonPoint : IEquatable<MortonPoint>
{
    public uint Y { get; }
    public uint X { get; }

    public MortonPoint(uint y, uint x)
    {
        this.Y = y;
        this.X = x;
    }

    /// <summary>
    /// Each step merges neighbouring kept bits, doubling the width of the contiguous runs from 1
    /// bit up to 32. Code 39 gives X 3 and Y 5, as it does in GridCell.
    /// </summary>
    public MortonPoint(ulong quadKey)
    {
        const ulong B0 = 0x5555555555555555;
        const ulong B1 = 0x3333333333333333;
        const ulong B2 = 0x0F0F0F0F0F0F0F0F;
        const ulong B3 = 0x00FF00FF00FF00FF;
        const ulong B4 = 0x0000FFFF0000FFFF;

        ulong even = quadKey & B0;
        ulong odd = (quadKey >> 1) & B0;

        even = (even | (even >> 1)) & B1;
        even = (even | (even >> 2)) & B2;
        even = (even | (even >> 4)) & B3;
        even = (even | (even >> 8)) & B4;
        even = (even | (even >> 16)) & 0xFFFFFFFF;

        odd = (odd | (odd >> 1)) & B1;
        odd = (odd | (odd >> 2)) & B2;
        odd = (odd | (odd >> 4)) & B3;
        odd = (odd | (odd >> 8)) & B4;
        odd = (odd | (odd >> 16)) & 0xFFFFFFFF;

        this.X = (uint)even;
        this.Y = (uint)odd;
    }

    public ulong ToMortonCode => Interleave(X, Y);

    public override string ToString()
    {
        return $"X: {X}, Y: {Y}";
    }

    public bool Equals(MortonPoint other)
    {
        return (other.Y == Y) && (other.X == X);
    }

    public override bool Equals(object obj)
    {
        if (obj is MortonPoint)
        {
            var tile = (MortonPoint)obj;
            return Equals(tile);
        }

        return false;
    }

    public override int GetHashCode()
    {
        unchecked
        {
            var hash = -1416534245;
            hash = (hash * -1521134295) + Y.GetHashCode();
            hash = (hash * -1521134295) + X.GetHashCode();
            return hash;
        }
    }

    /// <summary>
    /// Works in reverse of the constructor, spreading a 32-bit input's bits apart until they occupy
    /// alternate positions. hi is shifted one place so that it takes the odd bits.
    /// </summary>
    public static ulong Interleave(ulong low, ulong hi)
    {
        const ulong B0 = 0x0000FFFF0000FFFF;
        const ulong B1 = 0x00FF00FF00FF00FF;
        const ulong B2 = 0x0F0F0F0F0F0F0F0F;
        const ulong B3 = 0x3333333333333333;
        const ulong B4 = 0x5555555555555555;

        low = (low | (low << 16)) & B0;
        low = (low | (low << 8)) & B1;
        low = (low | (low << 4)) & B2;
        low = (low | (low << 2)) & B3;
        low = (low | (low << 1)) & B4;

        hi = (hi | (hi << 16)) & B0;
        hi = (hi | (hi << 8)) & B1;
        hi = (hi | (hi << 4)) & B2;
        hi = (hi | (hi << 2)) & B3;
        hi = (hi | (hi << 1)) & B4;

        return low | (hi << 1);
    }

    /// <summary>
    /// uint arithmetic wraps modulo 2^32 in an unchecked build and throws on overflow in a checked
    /// one. Arguments are passed Y first to match the constructor.
    /// </summary>
    public static MortonPoint operator +(MortonPoint a, MortonPoint b)
    {
        return new MortonPoint(a.Y + b.Y, a.X + b.X);
    }

    public static MortonPoint operator -(MortonPoint a, MortonPoint b)
    {
        return new MortonPoint(a.Y - b.Y, a.X - b.X);
    }

    public static bool operator ==(MortonPoint a, MortonPoint b)
    {
        return a.Equals(b);
    }

    public static bool operator !=(MortonPoint a, MortonPoint b)
    {
        return !a.Equals(b);
    }
}
