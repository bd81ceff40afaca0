using System.Collections.Generic;

/// <summary>
/// The User-Agent and extra headers sent with the requests of one client.
/// </summary>
internal class ClientSession
{
    private readonly Dictionary<string, string> headers = new Dictionary<string, string>();

    public ClientSession(string userAgentName)
    {
        UserAgentName = userAgentName;
    }

    public string UserAgentName { get; }

    public IEnumerable<KeyValuePair<string, string>> Headers => headers;

    public void SetHeader(string name, string value)
    {
        headers[name] = value;
    }
}
