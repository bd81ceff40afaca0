/*
 * Reinterprets a 32-bit float as an int and back: both fields sit at offset 0, so writing one
 * changes what the other reads, and equality and hashing use both views.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Explicit)]
internal struct FloatIntUnion : IEquatable<FloatIntUnion>
{
    [FieldOffset(0)]
    public float FloatValue;
    [FieldOffset(0)]
    public int IntValue;

    public override bool Equals(object obj)
    {
        if (obj is FloatIntUnion)
        {
            FloatIntUnion other = (FloatIntUnion)obj;
            return Equals(other);
        }

        return false;
    }

    /// <summary>
    /// The int check separates +0.0 from -0.0, which compare equal as floats but differ in their
    /// bits.
    /// </summary>
    public bool Equals(FloatIntUnion other)
    {
        return FloatValue == other.FloatValue &&
               IntValue == other.IntValue;
    }

    public override int GetHashCode()
    {
        var hashCode = 2023182542;
        hashCode = hashCode * -1521134295 + FloatValue.GetHashCode();
        hashCode = hashCode * -1521134295 + IntValue.GetHashCode();
        return hashCode;
    }

    public static bool operator ==(FloatIntUnion a, FloatIntUnion b)
    {
        return a.Equals(b);
    }

    public static bool operator !=(FloatIntUnion a, FloatIntUnion b)
    {
        return !(a == b);
    }
}
