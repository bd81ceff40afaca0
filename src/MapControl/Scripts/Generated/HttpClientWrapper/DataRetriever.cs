using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Retrieves content from the map services by configuration key.
/// </summary>
internal abstract class DataRetriever
{
    /// <summary>
    /// Creates the per-client request data (User-Agent and headers) for the named caller.
    /// </summary>
    public abstract ClientSession CreateRestRequest(string userAgentName, Version userAgentVersion);

    /// <summary>
    /// Sends a GET request to the URI the configuration holds under the given key.
    /// </summary>
    public abstract Task<ContentSourceBase> SendRequestAsync(string relativeUri, ClientSession restRequest = null,
        CancellationToken cancellationToken = default(CancellationToken));

    /// <summary>
    /// Sends a GET request to the URI the configuration holds under the given key, filled with the parameters.
    /// </summary>
    public abstract Task<ContentSourceBase> SendWithParametersAsync<T>(string relativeUri, ClientSession restRequest = null,
        Dictionary<string, T> queryParameters = null, CancellationToken cancellationToken = default(CancellationToken));
}
