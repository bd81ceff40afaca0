using System.Net.Http;

/// <summary>
/// Client options of a map session together with its configuration.
/// </summary>
internal class ClientSettings : ClientOptions
{
    private readonly ConfigurationStore configurationStore;

    public ClientSettings(HttpMessageHandler handler, string userAgent, ConfigurationStore configurationStore)
    {
        SetHandler(handler);
        SetUserAgent(userAgent);
        this.configurationStore = configurationStore;
    }

    public ConfigurationStore GetConfigurationStore()
    {
        return configurationStore;
    }
}
