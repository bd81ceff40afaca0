using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Every request goes out as a GET through one HttpClient that is created in the constructor and
/// kept for the life of this instance.
/// </summary>
class ApiClient : DataRetriever
{
    private readonly string _userAgent;
    private readonly ConfigurationStore _urlProvider;
    private readonly HttpClient _client;

    /// <summary>
    /// Gets the configuration used to build request URIs.
    /// </summary>
    public ConfigurationStore Configuration => _urlProvider;

    /// <summary>
    /// Gets the underlying HttpClient.
    /// </summary>
    internal HttpClient Client => _client;

    /// <summary>
    /// Initializes a new instance of the ApiClient class to send HTTP requests.
    /// </summary>
    /// <param name="urlProvider">The configuration for building request URIs</param>
    /// <param name="settings">An optional collection of settings for overriding defaults.</param>
    public ApiClient(ConfigurationStore urlProvider, ClientOptions settings = null)
    {
        // Checked first so that no HttpClient is created for a null store.
        _urlProvider = urlProvider ?? throw new ArgumentNullException("configuration");    

        // Create an HttpClient
        _client = (settings?.GetHandler() == null) ?
            new HttpClient() : new HttpClient(settings.GetHandler());

        // Set client properties
        _client.Timeout = settings?.GetTimeout() ?? ClientOptions.DefaultTimeout;
        // A null settings object leaves this null, so no default header is added and
        // CreateRestRequest adds no prefix.
        _userAgent = settings?.GetUserAgent();
        if (!string.IsNullOrWhiteSpace(_userAgent))
        {
            // A whitespace-only value is skipped. A malformed one makes Add throw here, in the
            // constructor.
            _client.DefaultRequestHeaders.Add("User-Agent", _userAgent);
        }
    }

    /// <inheritdoc/>
    public override async Task<ContentSourceBase> SendRequestAsync(string relativeUri, ClientSession restRequest = null,
        CancellationToken cancellationToken = default(CancellationToken))
    {
        // The type argument only satisfies the generic signature, because no query parameters are
        // passed.
        return await FetchResponseAsync<string>(relativeUri, restRequest, null, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <inheritdoc/>
    public override async Task<ContentSourceBase> SendWithParametersAsync<T>(string relativeUri, ClientSession restRequest = null,
        Dictionary<string, T> queryParameters = null, CancellationToken cancellationToken = default(CancellationToken))
    {
        return await FetchResponseAsync<T>(relativeUri, restRequest, queryParameters, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <inheritdoc/>
    public override ClientSession CreateRestRequest(string userAgentName, Version userAgentVersion)
    {
        // When a client-wide User-Agent is set, it prefixes the per-request one. For example,
        // "MapApp/1.0" with name "Tiles" and version 2.1 gives "MapApp/1.0 Tiles/2.1". Null or
        // blank gives "Tiles/2.1".
        string userAgentPrefix = !string.IsNullOrWhiteSpace(_userAgent) ? _userAgent + " " : string.Empty;

        return new ClientSession(string.Format("{0}{1}/{2}", userAgentPrefix, userAgentName, userAgentVersion));
    }

    private async Task<HttpResponseAdapter> FetchResponseAsync<T>(string relativeUri, ClientSession restRequest = null,
        Dictionary<string, T> queryParameters = null, CancellationToken cancellationToken = default(CancellationToken))
    {
        try
        {
            // Create full request URI
            Uri requestUri = _urlProvider.GetUri(relativeUri, queryParameters);

            // If a ClientSession was submitted, we'll use it to build the request.
            // Otherwise, we'll just use an HttpClient instance which is still supported.
            HttpResponseMessage responseMessage;
            // Only the request message is disposed. The response outlives this block and passes to
            // the returned HttpResponseAdapter.
            if (restRequest != null)
            {
                // Generate custom headers for this specific request.
                using (HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Get, requestUri))
                {
                    // Add headers from the ClientSession
                    requestMessage.Headers.Add("User-Agent", restRequest.UserAgentName);
                    foreach (var header in restRequest.Headers)
                    {
                        requestMessage.Headers.Add(header.Key, header.Value);
                    }

                    // Send request
                    responseMessage = await _client.SendAsync(requestMessage, cancellationToken)
                        .ConfigureAwait(false);
                }
            }
            else
            {
                // No individual request meta-data submitted, so use base request.
                responseMessage = await _client.GetAsync(requestUri, cancellationToken)
                    .ConfigureAwait(false);
            }

            // Throw if HTTP failure
            responseMessage.EnsureSuccessStatusCode();

            // Return a wrapped response based on the message.
            return new HttpResponseAdapter(responseMessage);
        }
        catch (OutOfMemoryException)
        {
            // These are rethrown unwrapped. HttpClient timeouts surface as TaskCanceledException,
            // an OperationCanceledException, so they also reach the caller as cancellation.
            throw;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (ConfigurationException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Everything else becomes RetrieverException with the original kept as the inner
            // exception. That includes HttpRequestException from a non-success status and invalid
            // header names or values.
            throw new RetrieverException(ex.Message, ex);
        }
    }
}
