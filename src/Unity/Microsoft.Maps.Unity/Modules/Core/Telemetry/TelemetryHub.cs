/*
 * Process-wide switch and sink holder: while enabled, StartScope hands out a scope bound to the
 * current sink; while disabled, it returns a sink-less scope whose Dispose does nothing.
 */
using System;

/// <summary>
/// Entry point for starting timing scopes and routing them to the current sink.
/// </summary>
internal class TelemetryHub
{
    private static readonly Lazy<TelemetryHub> lazyTelemetryHub =
        new Lazy<TelemetryHub>(() => new TelemetryHub());

    private static TelemetryHub Instance => lazyTelemetryHub.Value;

    private bool isEnabled;
    private TelemetrySinkBase sink = new NullTelemetrySink();

    private TelemetryHub()
    { }

    public static void SetSink(TelemetrySinkBase sink)
    {
        // Null falls back to a NullTelemetrySink, so sink is never null.
        if (sink == null)
        {
            Instance.sink = new NullTelemetrySink();
            return;
        }
        Instance.sink = sink;
    }

    public static void Enable()
    {
        Instance.isEnabled = true;
    }

    public static void Disable()
    {
        Instance.isEnabled = false;
    }

    public static TimingScope StartScope(string name)
    {
        var hub = Instance;
        if (hub.isEnabled)
        {
            // Read once, so the same sink gets the start notice and, through the scope, the end
            // notice.
            var currentSink = hub.sink;
            var scope = new TimingScope(currentSink, name);
            currentSink.OnScopeStarted(scope);
            return scope;
        }
        return new TimingScope(null);
    }
}
