/*
 * Times a named span for a telemetry sink. The sink constructor stamps the current UTC time and a
 * fresh id, and Dispose reports the scope to that sink, which suits a using block. The name-only
 * constructor builds a scope with no sink, id 0 and a shared start time, and its Dispose does
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// A timed scope that reports to its sink when disposed.
/// </summary>
internal struct TimingScope : IDisposable, IEquatable<TimingScope>
{
    /// <summary>
    /// Captured once when the type is initialized, so every sink-less scope has the same start
    /// time.
    /// </summary>
    private static readonly DateTime defaultStartTime = DateTime.UtcNow;
    private static int lastScopeId;

    private readonly TelemetrySinkBase sink;
    private readonly string name;
    private readonly DateTime startTime;
    private readonly int scopeId;

    public string Name => name;

    public DateTime StartTime => startTime;

    public int ScopeId => scopeId;

    internal TimingScope(string name)
    {
        this.name = name;
        sink = null;
        startTime = defaultStartTime;
        scopeId = 0;
    }

    internal TimingScope(TelemetrySinkBase sink, string name)
    {
        this.name = name;
        this.sink = sink;
        startTime = DateTime.UtcNow;
        // Interlocked gives distinct ids across threads, starting at 1.
        scopeId = Interlocked.Increment(ref lastScopeId);
    }

    public void Dispose()
    {
        if (sink != null)
        {
            sink.OnScopeEnded(this);
        }
    }

    public override bool Equals(object obj)
    {
        return obj is TimingScope other && Equals(other);
    }

    /// <summary>
    /// Copies of one scope compare equal, since the struct copy carries all four fields.
    /// </summary>
    public bool Equals(TimingScope other)
    {
        return EqualityComparer<TelemetrySinkBase>.Default.Equals(sink, other.sink) &&
            Name == other.Name &&
            StartTime == other.StartTime &&
            ScopeId == other.ScopeId;
    }

    public override int GetHashCode()
    {
        int hashCode = -2047590034;
        hashCode = hashCode * -1521134295 + EqualityComparer<TelemetrySinkBase>.Default.GetHashCode(sink);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
        hashCode = hashCode * -1521134295 + StartTime.GetHashCode();
        hashCode = hashCode * -1521134295 + ScopeId.GetHashCode();
        return hashCode;
    }

    public static bool operator ==(TimingScope left, TimingScope right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(TimingScope left, TimingScope right)
    {
        return !(left == right);
    }
}
