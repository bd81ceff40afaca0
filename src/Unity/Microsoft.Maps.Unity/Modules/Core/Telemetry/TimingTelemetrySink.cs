using System;

/// <summary>
/// Records the duration of every ended scope into the metrics collector.
/// </summary>
internal class TimingTelemetrySink : TelemetrySinkBase
{
    public void OnScopeStarted(TimingScope scope)
    {
    }

    /// <summary>
    /// The duration runs from the scope's UTC start to now. Scopes started while disabled never
    /// reach this sink.
    /// </summary>
    public void OnScopeEnded(TimingScope scope)
    {
        MetricsCollector.Record(scope.Name, (DateTime.UtcNow - scope.StartTime).TotalMilliseconds);
    }
}
