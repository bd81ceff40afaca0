/// <summary>
/// Immutable pair of integer coordinates with value equality. Both Equals overloads and the == and
/// != operators compare X and Y through IsEqualTo, and GetHashCode combines both fields.
/// </summary>
internal struct IntPoint : System.IEquatable<IntPoint>
{
    private readonly int x;
    private readonly int y;

    public IntPoint(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public readonly int X()
    {
        return x;
    }

    public readonly int Y()
    {
        return y;
    }

    public override bool Equals(object obj)
    {
        if (obj is IntPoint)
        {
            var other = (IntPoint)obj;
            return IsEqualTo(ref other);
        }
        return false;
    }

    public bool Equals(IntPoint obj)
    {
        return IsEqualTo(ref obj);
    }

    public bool IsEqualTo(ref IntPoint a)
    {
        IntPoint other = a;
        return X() == other.X() &&
               Y() == other.Y();
    }

    public override int GetHashCode()
    {
        // Each coordinate is added after the running hash is multiplied by -1521134295, so order
        // matters: (1,2) and (2,1) hash differently.
        var hash = 325884889;
        hash = hash * -1521134295 + X().GetHashCode();
        return hash * -1521134295 + Y().GetHashCode();
    }

    public static bool operator ==(IntPoint a, IntPoint b)
    {
        return a.IsEqualTo(ref b);
    }

    public static bool operator !=(IntPoint a, IntPoint b)
    {
        return !a.IsEqualTo(ref b);
    }
}
