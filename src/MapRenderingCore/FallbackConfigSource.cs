/*
 * Resolves a generation id for a request from a local ConfigurationStore first, and uses another
 * IConfigurationSource only when the request's configuration key is missing locally. The fallback
 * asks that source for its latest generation id, then passes that id into the same source's own
 * lookup. Without a fallback source, the missing-key exception is rethrown with its original stack
 * trace. This source always reports a latest generation id of 0.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

internal class FallbackConfigSource : IConfigurationSource
{
    private readonly ConfigurationStore templateReplacement;
    private readonly IConfigurationSource configurationNetworkFetcher;

    public FallbackConfigSource(ConfigurationStore templateReplacement, IConfigurationSource configurationNetworkFetcher = null)
    {
        this.templateReplacement = templateReplacement;
        this.configurationNetworkFetcher = configurationNetworkFetcher;
    }

    public async Task<int> GetLatestGenerationIdAsync(CancellationToken cancellationToken = default(CancellationToken))
    {
        return await Task.FromResult(0).ConfigureAwait(false);
    }

    public async Task<int> GetGenerationIdAsync(int currentVersion, ServiceRequest request, CancellationToken cancellationToken = default(CancellationToken))
    {
        try
        {
            // The stored value must parse as an invariant-culture integer. A FormatException here
            // is not caught and goes to the caller.
            return int.Parse(this.templateReplacement.Get(request.ConfigurationKey), CultureInfo.InvariantCulture);
        }
        catch (KeyNotFoundException ex)
        {
            if (this.configurationNetworkFetcher != null)
            {
                int version = await this.configurationNetworkFetcher.GetLatestGenerationIdAsync(cancellationToken).ConfigureAwait(false);

                return await this.configurationNetworkFetcher.GetGenerationIdAsync(version, request, cancellationToken).ConfigureAwait(false);
            }

            // Rethrow the exception ...
            ExceptionDispatchInfo.Capture(ex).Throw();
        }

        // I don't believe we are every going to get here BUT .net requires it so ...
        return 0;
    }
}
