/*
 * Wraps an HttpResponseMessage as a ContentSourceBase. Its response headers are copied once into a
 * dictionary at construction, and the body is read from the message's content only when asked.
 * ApiClient creates one only after EnsureSuccessStatusCode has passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;

/// <summary>
/// A wrapped implementation of ContentSourceBase based on System.Net.Http.HttpClient
/// </summary>
class HttpResponseAdapter : ContentSourceBase
{
    /// <summary>
    /// Kept so the body can be read after construction, by any of the three read methods.
    /// </summary>
    private readonly HttpResponseMessage _responseMessage;
    private readonly Dictionary<string, List<string>> _headers = new Dictionary<string, List<string>>();

    public override Dictionary<string, List<string>> Headers => _headers;

    /// <summary>
    /// Creates a new wrapper around <see cref="System.Net.Http.HttpResponseMessage"/>.
    /// </summary>
    /// <param name="responseMessage">the <see cref="System.Net.Http.HttpResponseMessage"/> 
    /// to wrap.</param>
    public HttpResponseAdapter(HttpResponseMessage responseMessage)
    {
        _responseMessage = responseMessage;

        // Populate headers
        if (responseMessage?.Headers != null)
        {
            foreach (var header in responseMessage.Headers)
            {
                // Each header name becomes one key holding all its values. Content headers such as
                // Content-Type live in Content.Headers, so they are not copied here.
                Headers.Add(header.Key, header.Value.ToList());
            }
        }
    }

    // <inheritdoc />
    public override async Task<byte[]> GetByteArrayAsync(CancellationToken cancellationToken = default(CancellationToken))
    {
        // Buffers the entire body in memory.
        return await _responseMessage.Content.ReadAsByteArrayAsync()
            .ConfigureAwait(false);
    }

    // <inheritdoc />
    public override async Task<Stream> GetStreamAsync(CancellationToken cancellationToken = default(CancellationToken))
    {
        return await _responseMessage.Content.ReadAsStreamAsync()
            .ConfigureAwait(false);
    }

    // <inheritdoc />
    public override async Task<string> ReadTextAsync(CancellationToken cancellationToken = default(CancellationToken))
    {
        // Decodes the body using the charset from the content headers, if one is given.
        return await _responseMessage.Content.ReadAsStringAsync()
            .ConfigureAwait(false);
    }
}
