/*
 * Wraps a 64-bit tick count as a value type that compares, orders, equates and hashes exactly as
 * the count does. Zero is never assigned, so it is the default value, holding 0 ticks. ToString
 * prints the count with the current UI culture's number format.
 */
using System;
using System.Globalization;

internal struct Stamp : IComparable<Stamp>, IEquatable<Stamp>
{
    /// <summary>
    /// Left at its default, so it holds 0 ticks.
    /// </summary>
    public static readonly Stamp Zero;

    private readonly long ticks;

    public readonly long Ticks() => this.ticks;

    public Stamp(long qpcTicks)
    {
        this.ticks = qpcTicks;
    }

    /// <summary>
    /// Copies the tick count from another stamp.
    /// </summary>
    public Stamp(Stamp duplicateOfTicks) : this(duplicateOfTicks.Ticks())
    {

    }

    public override int GetHashCode()
    {
        return this.Ticks().GetHashCode();
    }

    public static bool operator ==(Stamp leftHandSide, Stamp rightHandSide)
    {
        return leftHandSide.Ticks() == rightHandSide.Ticks();
    }

    public static bool operator !=(Stamp leftHandSide, Stamp rightHandSide)
    {
        return leftHandSide.Ticks() != rightHandSide.Ticks();
    }

    public static bool operator <(Stamp leftHandSide, Stamp rightHandSide)
    {
        return leftHandSide.Ticks() < rightHandSide.Ticks();
    }

    public static bool operator >(Stamp leftHandSide, Stamp rightHandSide)
    {
        return leftHandSide.Ticks() > rightHandSide.Ticks();
    }

    public static bool operator <=(Stamp leftHandSide, Stamp rightHandSide)
    {
        return leftHandSide.Ticks() <= rightHandSide.Ticks();
    }

    public static bool operator >=(Stamp leftHandSide, Stamp rightHandSide)
    {
        return leftHandSide.Ticks() >= rightHandSide.Ticks();
    }

    public override bool Equals(object obj)
    {
        // Any non-Stamp object, null included, is unequal.
        if (!(obj is Stamp))
        {
            return false;
        }
        return this.Ticks() == ((Stamp)obj).Ticks();
    }

    public bool Equals(Stamp other)
    {
        return this.Ticks() == other.Ticks();
    }

    public override string ToString()
    {
        // Only the culture's number format, such as its negative sign, can vary here; the count
        // itself is unchanged.
        IFormatProvider provider = CultureInfo.CurrentUICulture.NumberFormat;
        return this.Ticks().ToString(provider);
    }

    public int CompareTo(Stamp other)
    {
        return this.Ticks().CompareTo(other.Ticks());
    }
}
