/*
 * Process-wide store of recorded durations grouped by category, from which per-category summaries
 * are computed on demand. Recording, clearing and summarizing all lock the same object, so calls
 * from several threads do not interleave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Aggregates and summarizes telemetry events.
/// </summary>
internal class MetricsCollector
{
    /// <summary>
    /// Lazy creates the single instance on first use, thread-safely by default.
    /// </summary>
    private readonly static Lazy<MetricsCollector> lazyMetricsCollector =
        new Lazy<MetricsCollector>(() => new MetricsCollector());
    public static MetricsCollector Instance => lazyMetricsCollector.Value;
    private readonly object lockObject = new object();

    private readonly Dictionary<string, List<double>> categoryEvents =
        new Dictionary<string, List<double>>();

    private MetricsCollector()
    { }

    public static void Record(string category, double milliseconds)
    {
        lock (Instance.lockObject)
        {
            if (Instance.categoryEvents.TryGetValue(category, out List<double> durations))
            {
                durations.Add(milliseconds);
            }
            else
            {
                // A category's list is created holding its first duration, so stored lists are
                // never empty and Average, Min and Max below cannot fail for lack of elements.
                Instance.categoryEvents.Add(category, new List<double>() { milliseconds });
            }
        }
    }

    /// <summary>
    /// Clear's out all of the existing stats.
    /// </summary>
    public void Reset()
    {
        lock (lockObject)
        {
            categoryEvents.Clear();
        }
    }
    public MetricSummary GetSummary(string category)
    {
        lock (lockObject)
        {
            if (categoryEvents.TryGetValue(category, out List<double> durations))
            {
                return new MetricSummary(category, durations.Count, durations.Average(),
                    durations.Min(), durations.Max());
            }
        }
        // Unknown categories, including every category after Reset, report a count of 0 and zero
        // statistics.
        return new MetricSummary(category, 0, 0, 0, 0);
    }
}
