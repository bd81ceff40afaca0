/// <summary>
/// A sink that ignores all scopes.
/// </summary>
internal class NullTelemetrySink : TelemetrySinkBase
{
    public void OnScopeStarted(TimingScope scope)
    {
    }

    public void OnScopeEnded(TimingScope scope)
    {
    }
}
