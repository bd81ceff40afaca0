/// <summary>
/// Receives the timing scopes started through the telemetry hub.
/// </summary>
internal interface TelemetrySinkBase
{
    void OnScopeStarted(TimingScope scope);

    void OnScopeEnded(TimingScope scope);
}
