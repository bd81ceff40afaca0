/*
 * Describes a window as a start offset and an element count; the list adapters use it to map local
 * indices into a larger store. Because this is a mutable struct, SetOffset and SetCount change
 * only the copy they are called on. Two segments are equal when both offset and count match, and
 * the hash combines the same two fields.
 */
using System;

internal struct Segment : IEquatable<Segment>
{
    private int offset;
    private int count;

    public int Offset() { return offset; }
    public void SetOffset(int value) { offset = value; }
    public int Count() { return count; }
    public void SetCount(int value) { count = value; }

    public Segment(int start, int length)
    {
        offset = start;
        count = length;
    }

    public override string ToString()
    {
        return $"{offset}, {count}";
    }

    public override bool Equals(object obj)
    {
        if (obj is Segment)
        {
            Segment other = (Segment)obj;
            return Equals(other);
        }
        return false;
    }

    public bool Equals(Segment other)
    {
        return offset == other.offset && count == other.count;
    }

    public override int GetHashCode()
    {
        unchecked
        {
            var hash = -1730557556;
            hash = (hash * -1521134295) + offset.GetHashCode();
            hash = (hash * -1521134295) + count.GetHashCode();
            return hash;
        }
    }

    public static bool operator ==(Segment a, Segment b)
    {
        return a.Equals(b);
    }

    public static bool operator !=(Segment a, Segment b)
    {
        return !(a == b);
    }
}
