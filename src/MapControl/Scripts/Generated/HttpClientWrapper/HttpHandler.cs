using System.Net.Http;

/// <summary>
/// The HTTP message handler the map session sends its requests through.
/// </summary>
internal class HttpHandler : HttpClientHandler
{
}
