using System;
using System.Collections.Generic;

/// <summary>
/// Settings for resolving generation ids: whether the rewrite rules apply, the rules, and ids already known per request.
/// </summary>
internal class SettingsBase
{
    private bool enabled;
    private Dictionary<string, Func<ServiceRequest, ServiceRequest>> rewriteRules;
    private Dictionary<ServiceRequest, int> requestCounts;

    public bool IsEnabled()
    {
        return enabled;
    }

    public void SetEnabled(bool value)
    {
        enabled = value;
    }

    public Dictionary<string, Func<ServiceRequest, ServiceRequest>> GetRewriteRules()
    {
        return rewriteRules;
    }

    public void SetRewriteRules(Dictionary<string, Func<ServiceRequest, ServiceRequest>> value)
    {
        rewriteRules = value;
    }

    public Dictionary<ServiceRequest, int> GetRequestCounts()
    {
        return requestCounts;
    }

    public void SetRequestCounts(Dictionary<ServiceRequest, int> value)
    {
        requestCounts = value;
    }
}
