using System;

internal struct Segment : IEquatable<Segment>
{
    public int Offset { get; set; }
    public int Count { get; set; }

    public Segment(int start, int length)
    {
        Offset = start;
        Count = length;
    }

    public override string ToString()
    {
        return $"{Offset}, {Count}";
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
        return Offset == other.Offset && Count == other.Count;
    }

    public override int GetHashCode()
    {
        unchecked
        {
            var hash = -1730557556;
            hash = (hash * -1521134295) + Offset.GetHashCode();
            hash = (hash * -1521134295) + Count.GetHashCode();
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
