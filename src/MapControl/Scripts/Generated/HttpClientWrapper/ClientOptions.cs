using System;
using System.Net.Http;

/// <summary>
/// Allows overriding defaults for <see cref="ApiClient"/>
/// </summary>
class ClientOptions
{
    /// <summary>
    /// Default setting for maximum length of time to wait for request/response before erroring out.
    /// </summary>
    public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(100);

    // Private members
    private string _userAgentName;
    /// <summary>
    /// Null means ApiClient builds its HttpClient with the default handler.
    /// </summary>
    private HttpMessageHandler _handler;
    /// <summary>
    /// An unset timeout equals DefaultTimeout, so callers get the same value whether or not they
    /// call SetTimeout.
    /// </summary>
    private TimeSpan _timeout = DefaultTimeout;

    /// <summary>
    /// Gets the User-Agent name for all requests.
    /// </summary>
    public string GetUserAgent()
    {
        return _userAgentName;
    }

    /// <summary>
    /// Sets the User-Agent name for all requests.
    /// </summary>
    public void SetUserAgent(string value)
    {
        _userAgentName = value;
    }

    /// <summary>
    /// Gets the HttpMessageHandler for sending requests.
    /// </summary>
    public HttpMessageHandler GetHandler()
    {
        return _handler;
    }

    /// <summary>
    /// Sets the HttpMessageHandler for sending requests.
    /// </summary>
    public void SetHandler(HttpMessageHandler value)
    {
        _handler = value;
    }

    /// <summary>
    /// Gets the maximum length of time to wait for request/response before erroring out.
    /// </summary>
    public TimeSpan GetTimeout()
    {
        return _timeout;
    }

    /// <summary>
    /// Sets the maximum length of time to wait for request/response before erroring out.
    /// </summary>
    public void SetTimeout(TimeSpan value)
    {
        // Not validated here. HttpClient.Timeout rejects zero or negative spans other than
        // Timeout.InfiniteTimeSpan, so a bad value throws when ApiClient is constructed.
        _timeout = value;
    }
}
