/*
 * Sets up a map session from a developer key. The constructor sets the mobile flag and builds
 * client settings from the decoded configuration templates. When the key is not blank, it starts
 * creating a SessionClient on a thread-pool task; with a blank key it only asks the validator to
 * report the problem. WaitForClientAsync, LoadSessionAsync and GetSessionKeyAsync all await that
 * one task and return null when it was never started or produced no client. LoadSessionAsync uses
 * the client's own store on its first call and a new MapSessionClient on each later call, then
 * waits for the session result before building a TileImageryClient.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Represents the internal functionality of an MapSession instance.
/// </summary>
internal class SessionInitializer
{
    /// <summary>
    /// Stays null when the constructor got a blank key, and every await of it below checks for that
    /// first.
    /// </summary>
    private readonly Task<SessionClient> clientTask;
    private readonly string developerKey;
    /// <summary>
    /// Starts false; the first LoadSessionAsync sets it, so only that call uses the client's store.
    /// </summary>
    private bool isStoreUsed;
    /// <summary>
    /// Counts 1 after the constructor starts a client; each LoadSessionAsync after the first adds
    /// 1, so a second call makes it 2.
    /// </summary>
    private int sessionCount;
    private readonly ClientSettings clientSettings;
    private readonly bool isMobilePlatform;

    /// <summary>
    /// Text of the service configuration, decoded once per instance; LoadConfigurationStore fills
    /// in the configuration URL before parsing it.
    /// </summary>
    private readonly string configurationTemplate = StringDecoder.Decode(new byte[] { 1, 68, 81, 111, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 66, 55, 68, 81, 111, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 109, 100, 108, 98, 109, 86, 121, 89, 88, 82, 112, 98, 50, 52, 105, 79, 105, 66, 55, 68, 81, 111, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 65, 105, 97, 87, 81, 105, 79, 105, 65, 105, 97, 72, 82, 48, 99, 72, 77, 54, 76, 121, 57, 48, 77, 67, 53, 122, 99, 50, 119, 117, 89, 87, 115, 117, 100, 71, 108, 115, 90, 88, 77, 117, 100, 109, 108, 121, 100, 72, 86, 104, 98, 71, 86, 104, 99, 110, 82, 111, 76, 109, 53, 108, 100, 67, 57, 48, 97, 87, 120, 108, 99, 121, 57, 110, 90, 87, 52, 105, 76, 65, 48, 75, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 110, 78, 119, 90, 87, 78, 112, 90, 109, 108, 106, 73, 106, 111, 103, 73, 109, 104, 48, 100, 72, 66, 122, 79, 105, 56, 118, 100, 68, 65, 117, 99, 51, 78, 115, 76, 109, 70, 114, 76, 110, 82, 112, 98, 71, 86, 122, 76, 110, 90, 112, 99, 110, 82, 49, 89, 87, 120, 108, 89, 88, 74, 48, 97, 67, 53, 117, 90, 88, 81, 118, 100, 71, 108, 115, 90, 88, 77, 118, 97, 87, 49, 110, 90, 50, 86, 117, 80, 50, 99, 57, 101, 50, 100, 108, 98, 107, 108, 107, 102, 83, 90, 112, 98, 87, 70, 110, 90, 88, 82, 53, 99, 71, 85, 57, 101, 50, 100, 108, 98, 109, 86, 121, 89, 88, 82, 112, 98, 50, 53, 85, 101, 88, 66, 108, 102, 83, 90, 117, 80, 88, 112, 55, 74, 110, 116, 104, 100, 72, 82, 114, 90, 88, 108, 57, 80, 88, 116, 104, 100, 72, 82, 50, 89, 87, 120, 57, 102, 83, 73, 78, 67, 105, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 66, 57, 76, 65, 48, 75, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 74, 115, 98, 50, 100, 110, 97, 87, 53, 110, 73, 106, 112, 55, 68, 81, 111, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 74, 122, 90, 88, 78, 122, 97, 87, 57, 117, 73, 106, 111, 105, 97, 72, 82, 48, 99, 72, 77, 54, 76, 121, 57, 119, 98, 71, 70, 48, 90, 109, 57, 121, 98, 83, 53, 105, 97, 87, 53, 110, 76, 109, 78, 118, 98, 83, 57, 110, 90, 87, 56, 118, 100, 50, 86, 105, 99, 50, 86, 121, 100, 109, 108, 106, 90, 88, 77, 118, 100, 106, 69, 118, 84, 71, 57, 110, 90, 50, 108, 117, 90, 49, 78, 108, 99, 110, 90, 112, 89, 50, 85, 118, 84, 71, 57, 110, 90, 50, 108, 117, 90, 49, 78, 108, 99, 110, 90, 112, 89, 50, 85, 117, 99, 51, 90, 106, 76, 48, 120, 118, 90, 122, 57, 108, 98, 110, 82, 121, 101, 84, 49, 55, 90, 87, 53, 48, 99, 110, 108, 57, 74, 109, 90, 116, 100, 68, 48, 120, 74, 110, 82, 53, 99, 71, 85, 57, 77, 121, 90, 110, 99, 109, 57, 49, 99, 68, 49, 55, 90, 51, 74, 118, 100, 88, 66, 57, 74, 109, 53, 104, 98, 87, 85, 57, 101, 51, 66, 121, 98, 50, 82, 49, 89, 51, 82, 57, 74, 110, 90, 108, 99, 110, 78, 112, 98, 50, 52, 57, 101, 51, 90, 108, 99, 110, 78, 112, 98, 50, 53, 57, 74, 109, 70, 49, 100, 71, 103, 57, 101, 50, 78, 121, 90, 87, 82, 108, 98, 110, 82, 112, 89, 87, 120, 122, 102, 83, 73, 78, 67, 105, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 66, 57, 76, 65, 48, 75, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 74, 106, 98, 50, 53, 109, 97, 87, 100, 49, 99, 109, 70, 48, 97, 87, 57, 117, 73, 106, 111, 103, 73, 110, 116, 106, 98, 50, 53, 109, 97, 87, 100, 49, 99, 109, 70, 48, 97, 87, 57, 117, 86, 88, 74, 115, 102, 83, 73, 78, 67, 105, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 67, 65, 103, 73, 72, 48, 61 });

    /// <summary>
    /// URL of the configuration, with the environment still to be filled in by
    /// LoadConfigurationStore.
    /// </summary>
    private readonly string configurationUrlTemplate = StringDecoder.Decode(new byte[] { 1, 97, 72, 82, 48, 99, 72, 77, 54, 76, 121, 57, 108, 89, 50, 52, 117, 90, 71, 86, 50, 76, 110, 90, 112, 99, 110, 82, 49, 89, 87, 120, 108, 89, 88, 74, 48, 97, 67, 53, 117, 90, 88, 81, 118, 85, 107, 86, 84, 86, 67, 57, 87, 77, 83, 57, 78, 89, 88, 66, 68, 98, 50, 53, 48, 99, 109, 57, 115, 81, 50, 57, 117, 90, 109, 108, 110, 100, 88, 74, 104, 100, 71, 108, 118, 98, 105, 57, 49, 98, 109, 108, 48, 101, 83, 56, 120, 76, 106, 65, 117, 78, 67, 52, 119, 80, 50, 86, 117, 100, 109, 108, 121, 98, 50, 53, 116, 90, 87, 53, 48, 80, 88, 116, 108, 98, 110, 90, 112, 99, 109, 57, 117, 98, 87, 86, 117, 100, 72, 48, 109, 98, 87, 116, 48, 80, 88, 116, 116, 89, 88, 74, 114, 90, 88, 82, 57, 74, 110, 74, 108, 90, 50, 108, 118, 98, 106, 49, 55, 99, 109, 86, 110, 97, 87, 57, 117, 102, 81, 61, 61 });

    /// <summary>
    /// Gets the client settings of this session.
    /// </summary>
    public ClientSettings GetClientSettings()
    {
        return clientSettings;
    }

    /// <summary>
    /// Gets whether the application runs on one of the platforms handled as mobile.
    /// </summary>
    public bool IsMobilePlatform()
    {
        return isMobilePlatform;
    }

    /// <summary>
    /// Get the name and version of the SDK.
    /// </summary>
    internal static System.Reflection.AssemblyName GetSdkAssemblyName()
    {
        // AssemblyQualifiedName has the form "TypeName, AssemblyName, Version=…, Culture=…,
        // PublicKeyToken=…". Cutting after the first ", " leaves the assembly's full name, which
        // AssemblyName parses, so its Version is the SDK's version.
        var typeName = typeof(MapsSdk).AssemblyQualifiedName;
        return new System.Reflection.AssemblyName(typeName.Substring(typeName.IndexOf(", ", StringComparison.Ordinal) + 2));
    }

    /// <summary>
    /// Create a new <see cref="SessionInitializer"/> instance.
    /// </summary>
    /// <param name="developerKey">The developer key of the MapSession.</param>
    /// <param name="validator">Reports a missing or invalid developer key.</param>
    /// <param name="language">The language of the session.</param>
    public SessionInitializer(string developerKey, DeveloperKeyValidator validator, string language)
    {
        this.developerKey = developerKey;
        // Android, iOS and the three UWP player platforms (ARM, x64, x86) count as mobile; the
        // flag is later passed to MapsSdk.CreateImageryClientAsync.
        isMobilePlatform = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.WSAPlayerARM || Application.platform == RuntimePlatform.WSAPlayerX64 || Application.platform == RuntimePlatform.WSAPlayerX86;
        // Built before the key check, so GetClientSettings returns settings even when no client is
        // created.
        clientSettings = CreateClientSettings();

        if (!string.IsNullOrWhiteSpace(developerKey))
        {
            sessionCount++;
            // Runs on the thread pool, so a key failure inside CreateClientAsync reaches the
            // validator off the main thread. The validator then logs without pinging the game
            // object.
            clientTask = Task.Run(() => CreateClientAsync(developerKey, validator, language, GetClientSettings()));

            return;
        }
        // No client task is created here, so every later call on this instance returns null.
        validator.ValidateKey();
    }

    /// <summary>
    /// Waits for the client of this session.
    /// </summary>
    public async Task<SessionClient> WaitForClientAsync()
    {
        // ConfigureAwait(false) means the caller may resume off Unity's main thread.
        return clientTask != null ? await clientTask.ConfigureAwait(false) : null;
    }

    public async Task<TileImageryClient> LoadSessionAsync()
    {
        var client = await WaitForClientAsync().ConfigureAwait(false);

        // client is null when CreateClientAsync caught an exception, so no session is loaded and
        // no imagery client is made.
        if (clientTask == null || client == null)
        {
            return null;
        }

        // First call: the store already held by the client. Later calls: a fresh MapSessionClient
        // for the same key, backed by that client.
        var sessionClient = !isStoreUsed ?
            client.GetStore() :
            CreateSessionClient(developerKey, client);

        if (isStoreUsed)
        {
            sessionCount++;
        }

        isStoreUsed = true;

        // Blocks the imagery client until the session result arrives; the default token means this
        // wait cannot be cancelled.
        await sessionClient.GetResultAsync(null, default(CancellationToken)).ConfigureAwait(false);

        return await MapsSdk.CreateImageryClientAsync(client, IsMobilePlatform()).ConfigureAwait(false);
    }

    public async Task<string> GetSessionKeyAsync()
    {
        SessionClient client = null;
        if (clientTask != null)
        {
            client = await clientTask.ConfigureAwait(false);
        }

        if (client == null)
        {
            return null;
        }

        // Always asks the client's store for the result, regardless of which session
        // LoadSessionAsync last used.
        var accessInfo = await client.GetStore().GetResultAsync(null, default(CancellationToken)).ConfigureAwait(false);
        // The segment is upper-cased with invariant culture, so the result does not depend on the
        // device's locale.
        return accessInfo.Segment.ToUpperInvariant();
    }

    private ClientSettings CreateClientSettings()
    {
        var configurationStore = LoadConfigurationStore();
        return new ClientSettings(new HttpHandler(), GetUserAgent(), configurationStore);
    }

    /// <summary>
    /// Never throws. A rejected key (UnauthorizedAccessException) goes to the validator, which logs
    /// only once per validator. Any other exception is logged as a possible offline device. Both
    /// cases return null.
    /// </summary>
    private static async Task<SessionClient> CreateClientAsync(string developerKey, DeveloperKeyValidator validator, string language, ClientSettings settings)
    {
        try
        {
            // Passed on as null, so no request counts are preset.
            Dictionary<ServiceRequest, int> requestCounts = null;
            var sessionSettings = new SessionSettings();
            sessionSettings.SetEnabled(true);
            sessionSettings.SetLabel(language);
            // Installs the RouteRewriteRules table so this client's requests are redirected by
            // route key.
            sessionSettings.SetRewriteRules(RouteRewriteRules.RewriteRules);
            sessionSettings.SetRequestCounts(requestCounts);

            return await SessionClient.CreateAsync(
                developerKey,
                ApiConstants.ClientId,
                ApiConstants.ClientName,
                GetSdkAssemblyName().Version,
                settings.GetConfigurationStore(),
                settings,
                sessionSettings,
                default(CancellationToken)).ConfigureAwait(false);
        }
        catch (UnauthorizedAccessException)
        {
            validator.ValidateKey();
        }
        catch (Exception e)
        {
            Debug.LogError(string.Format("Failed to initialize the MapSession. Device may be offline.\r\n{0}", e));
        }

        return null;
    }

    private ConfigurationStore LoadConfigurationStore()
    {
        // Any "{environment}" in the URL template becomes "prod", and the result replaces
        // "{configurationUrl}" in the configuration text.
        var configurationUrl = configurationUrlTemplate;
        configurationUrl = configurationUrl.Replace("{environment}", "prod");
        var configuration = configurationTemplate.Replace("{configurationUrl}", configurationUrl);
        if (Microsoft.Maps.Unity.MapSession.ServiceAddress != null)
        {
            // Point every service host at the configured address (e.g. the stand-in map service).
            configuration = System.Text.RegularExpressions.Regex.Replace(configuration, "https://[^/\"]+", Microsoft.Maps.Unity.MapSession.ServiceAddress.GetLeftPart(UriPartial.Authority));
        }
        return ConfigurationReader.Parse(configuration);
    }

    private static MapSessionClient CreateSessionClient(string developerKey, DataRetriever retriever)
    {
        // Gets a default SessionSettings: no language, rewrite rules or enabled flag are set here,
        // unlike in CreateClientAsync.
        return new MapSessionClient(developerKey, ApiConstants.ClientId, ApiConstants.ClientName, GetSdkAssemblyName().Version, retriever, new SessionSettings());
    }

    /// <summary>
    /// Provides information about the application and the SDK in a format
    /// to specify in the `User-Agent` HTTP header for web requests.
    /// </summary>
    private static string GetUserAgent()
    {
        // Product name and version of the Unity application
        var productName = Application.productName;
        var productVersion = Application.version;

        // Version of the SDK
        var sdkVersion = GetSdkAssemblyName().Version;

        // For a product "MyApp" at version "2.1" this yields "MyApp/2.1 MapsSDK-Unity/" followed
        // by the SDK assembly version.
        return string.Format("{0}/{1} MapsSDK-Unity/{2}", productName, productVersion, sdkVersion);
    }
}
