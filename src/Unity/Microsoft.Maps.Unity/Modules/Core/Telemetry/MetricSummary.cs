/*
 * Immutable snapshot of the count, average, minimum and maximum duration recorded under one name,
 * with value equality over all five fields.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Statistics over the durations recorded for one category.
/// </summary>
internal struct MetricSummary : IEquatable<MetricSummary>
{
    private readonly string name;
    private readonly int count;
    private readonly double average;
    private readonly double minimum;
    private readonly double maximum;

    public string Name => name;

    public int Count => count;

    public double Average => average;

    public double Minimum => minimum;

    public double Maximum => maximum;

    /// <summary>
    /// Values are stored as given; nothing checks that count agrees with the other figures.
    /// </summary>
    internal MetricSummary(string name, int count, double average, double minimum, double maximum)
    {
        this.name = name;
        this.count = count;
        this.average = average;
        this.minimum = minimum;
        this.maximum = maximum;
    }

    public override bool Equals(object obj)
    {
        return obj is MetricSummary other && Equals(other);
    }

    /// <summary>
    /// Compares every field exactly, the name by ordinal string equality and the doubles with ==,
    /// so summaries taken before and after one more recording usually differ.
    /// </summary>
    public bool Equals(MetricSummary other)
    {
        return Name == other.Name &&
            Count == other.Count &&
            Average == other.Average &&
            Minimum == other.Minimum &&
            Maximum == other.Maximum;
    }

    public override int GetHashCode()
    {
        // Combines the same five fields in the same order as Equals, so equal summaries get equal
        // hash codes; the multiply-add wraps on overflow.
        int hashCode = 1765012042;
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
        hashCode = hashCode * -1521134295 + Count.GetHashCode();
        hashCode = hashCode * -1521134295 + Average.GetHashCode();
        hashCode = hashCode * -1521134295 + Minimum.GetHashCode();
        hashCode = hashCode * -1521134295 + Maximum.GetHashCode();
        return hashCode;
    }

    public static bool operator ==(MetricSummary left, MetricSummary right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(MetricSummary left, MetricSummary right)
    {
        return !(left == right);
    }
}
