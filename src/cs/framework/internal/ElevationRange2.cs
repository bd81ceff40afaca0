/*
 * Immutable pair of minimum and maximum elevation, compared by exact float equality of both ends.
 */
using System;

internal struct ElevationRange2 : IEquatable<ElevationRange2>
{
    private readonly float minimum;
    private readonly float maximum;

    public readonly float GetMinimum() => minimum;

    public readonly float GetMaximum() => maximum;

    public ElevationRange2(float minimum, float maximum)
    {
        this.minimum = minimum;
        this.maximum = maximum;
    }

    public bool Equals(ElevationRange2 other) => GetMinimum() == other.GetMinimum() && GetMaximum() == other.GetMaximum();

    public override int GetHashCode()
    {
        unchecked
        {
            // Both floats are mixed in with a fixed seed and multiplier inside unchecked
            // arithmetic, so overflow wraps instead of throwing. Equal ranges always give equal
            // hashes.
            var hashCode = 1447235692;
            hashCode = hashCode * -1521134295 + GetMinimum().GetHashCode();
            hashCode = hashCode * -1521134295 + GetMaximum().GetHashCode();
            return hashCode;
        }
    }

    public static bool operator ==(ElevationRange2 x, ElevationRange2 y) => x.Equals(y);

    public static bool operator !=(ElevationRange2 x, ElevationRange2 y) => !(x == y);

    public override bool Equals(object obj) => obj is ElevationRange2 other && Equals(other);
}
