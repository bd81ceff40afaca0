using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Resolves the data generation id of a request: applies the rewrite rules, asks the source, and keeps the answer per request.
/// </summary>
internal class CoverageStore
{
    private readonly SettingsBase settings;
    private readonly IConfigurationSource source;
    private readonly Dictionary<ServiceRequest, int> resolved;

    public CoverageStore(SettingsBase settings, IConfigurationSource source)
    {
        this.settings = settings ?? throw new ArgumentNullException(nameof(settings));
        this.source = source ?? throw new ArgumentNullException(nameof(source));
        resolved = settings.GetRequestCounts() != null ? new Dictionary<ServiceRequest, int>(settings.GetRequestCounts()) : new Dictionary<ServiceRequest, int>();
    }

    public async Task<int> GetVersionAsync(ServiceRequest request, CancellationToken cancellationToken = default(CancellationToken))
    {
        if (settings.IsEnabled() && settings.GetRewriteRules() != null)
        {
            foreach (Func<ServiceRequest, ServiceRequest> rule in settings.GetRewriteRules().Values)
            {
                request = rule(request);
            }
        }

        lock (resolved)
        {
            if (resolved.TryGetValue(request, out int known))
            {
                return known;
            }
        }

        int latest = await source.GetLatestGenerationIdAsync(cancellationToken).ConfigureAwait(false);
        int id = await source.GetGenerationIdAsync(latest, request, cancellationToken).ConfigureAwait(false);

        lock (resolved)
        {
            resolved[request] = id;
        }

        return id;
    }
}
