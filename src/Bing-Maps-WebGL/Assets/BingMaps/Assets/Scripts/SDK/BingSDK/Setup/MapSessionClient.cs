using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Sets up the session for the map services and caches the result until it expires.
/// </summary>
internal class MapSessionClient
{
    #region [Private Fields]

    private readonly SemaphoreSlim serviceSemaphore = new SemaphoreSlim(1);
    private readonly object locker = new object();

    private string bingMapsKey;
    private string groupName;
    private string productName;
    private string version;
    private int requestCount;
    private EventHandler<AccessInfoEventArgs> resultReceived;

    private ExpiringAccessInfo? cachedResult;

    private readonly DataRetriever dataRetriever;
    private readonly string logPath;
    private readonly string label;
    #endregion

    #region [Constructor]

    /// <summary>
    /// Creates an instance of the <see cref="MapSessionClient"/> class.
    /// </summary>
    /// <param name="bingMapsKey">The client key used to access the map services.</param>
    /// <param name="groupName">Name of the group accessed.</param>
    /// <param name="productName">Name of the calling client.</param>
    /// <param name="version">Version of the calling client.</param>
    /// <param name="dataRetriever">Provides methods to retrieve data from the services.</param>
    /// <param name="options">A set of additional settings.</param>
    public MapSessionClient(string bingMapsKey, string groupName, string productName, Version version, DataRetriever dataRetriever, SessionSettings options = null)
    {
        if (string.IsNullOrWhiteSpace(bingMapsKey))
        {
            throw new ArgumentException(StringDecoder.Decode(new byte[] { 1, 81, 83, 66, 67, 97, 87, 53, 110, 73, 69, 49, 104, 99, 72, 77, 103, 97, 50, 86, 53, 73, 71, 108, 122, 73, 72, 74, 108, 99, 88, 86, 112, 99, 109, 86, 107, 76, 103, 61, 61 }), nameof(bingMapsKey));
        }

        this.groupName = groupName ?? throw new ArgumentNullException(nameof(groupName));
        this.productName = productName ?? throw new ArgumentNullException(nameof(productName));
        this.version = version?.ToString() ?? throw new ArgumentNullException(nameof(version));
        this.dataRetriever = dataRetriever ?? throw new ArgumentNullException(nameof(dataRetriever));

        this.logPath = (options == null || string.IsNullOrWhiteSpace(options.GetLogPath())) ? @"logging\session" : options.GetLogPath();
        this.label = options == null ? string.Empty : options.GetLabel();
        this.bingMapsKey = bingMapsKey;
    }

    #endregion

    #region [Public Methods]

    public string GetApiKey()
    {
        return this.bingMapsKey;
    }

    public string GetGroupName()
    {
        return this.groupName;
    }

    public string GetProductName()
    {
        return this.productName;
    }

    public string GetVersion()
    {
        return this.version;
    }

    public int GetRequestCount()
    {
        return this.requestCount;
    }

    /// <summary>
    /// Subscribes a handler; it is called at once if a valid result is already cached.
    /// </summary>
    public void AddResultReceived(EventHandler<AccessInfoEventArgs> value)
    {
        if (value == null)
        {
            throw new ArgumentNullException(nameof(value));
        }

        lock (this.locker)
        {
            this.resultReceived += value;

            if (this.cachedResult.HasValue && this.cachedResult.Value.IsValid)
            {
                value(this, new AccessInfoEventArgs(this.cachedResult.Value));
            }
        }
    }

    public void RemoveResultReceived(EventHandler<AccessInfoEventArgs> value)
    {
        lock (this.locker)
        {
            this.resultReceived -= value;
        }
    }

    /// <summary>
    /// Gets the session result, requesting it if no valid result is cached.
    /// </summary>
    /// <param name="session">Optional parameter. The client session to use.</param>
    /// <param name="cancellationToken">Optional parameter. A System.Threading.CancellationToken Object to cancel the asynchronous operation.</param>
    public async Task<ExpiringAccessInfo> GetResultAsync(ClientSession session = null, CancellationToken cancellationToken = default)
    {
        if (!DoesCachedResultExist)
        {
            await this.serviceSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

            // Check again, it may have been waiting on another call to complete
            if (!DoesCachedResultExist)
            {
                try
                {
                    var response = await this.dataRetriever.SendWithParametersAsync<string>(
                                                        this.logPath,
                                                        session,
                                                        new Dictionary<string, string>
                                                        {
                                                            {StringDecoder.Decode(new byte[] { 1, 90, 87, 53, 48, 99, 110, 107, 61 }), "0"},
                                                            {StringDecoder.Decode(new byte[] { 1, 90, 51, 74, 118, 100, 88, 65, 61 }), this.GetGroupName()},
                                                            {StringDecoder.Decode(new byte[] { 1, 99, 72, 74, 118, 90, 72, 86, 106, 100, 65, 61, 61 }), this.GetProductName()},
                                                            {StringDecoder.Decode(new byte[] { 1, 100, 109, 86, 121, 99, 50, 108, 118, 98, 103, 61, 61 }), this.GetVersion()},
                                                            {StringDecoder.Decode(new byte[] { 1, 89, 51, 74, 108, 90, 71, 86, 117, 100, 71, 108, 104, 98, 72, 77, 61 }), this.GetApiKey()}
                                                        }, cancellationToken).ConfigureAwait(false);

                    var text = await response.ReadTextAsync(cancellationToken).ConfigureAwait(false);
                    var resourceSet = ResultParser.Parse(text);
                    var bingMapServicesUrl = resourceSet.GetProperty(StringDecoder.Decode(new byte[] { 1, 99, 50, 86, 122, 99, 50, 108, 118, 98, 107, 108, 107 })).ToString().Replace("\"", "");

                    var analyticsHeaders = new List<string>();

                    foreach (var header in resourceSet.GetProperty(StringDecoder.Decode(new byte[] { 1, 89, 50, 70, 119, 89, 87, 74, 112, 98, 71, 108, 48, 97, 87, 86, 122 })).AsArray())
                    {
                        if (!string.IsNullOrWhiteSpace((string)header))
                        {
                            analyticsHeaders.Add((string)header);
                        }
                    }

                    if (!response.Headers.TryGetValue(StringDecoder.Decode(new byte[] { 1, 87, 67, 49, 67, 84, 83, 49, 66, 100, 88, 82, 111, 82, 88, 104, 119, 97, 88, 74, 108 }), out List<string> expires) || expires.Count <= 0)
                    {
                        throw new InvalidOperationException(StringDecoder.Decode(new byte[] { 1, 82, 109, 70, 112, 98, 71, 86, 107, 73, 72, 82, 118, 73, 72, 90, 104, 98, 71, 108, 107, 89, 88, 82, 108, 73, 69, 74, 112, 98, 109, 99, 103, 84, 87, 70, 119, 99, 121, 66, 114, 90, 88, 107, 117, 73, 69, 108, 117, 100, 109, 70, 115, 97, 87, 81, 103, 99, 109, 86, 122, 99, 71, 57, 122, 90, 83, 66, 111, 90, 87, 70, 107, 90, 88, 74, 122, 76, 103, 61, 61 }));
                    }

                    DateTime expiration;
                    try
                    {
                        expiration = DateTime.Parse(expires[0], CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        throw new InvalidOperationException(StringDecoder.Decode(new byte[] { 1, 82, 109, 70, 112, 98, 71, 86, 107, 73, 72, 82, 118, 73, 72, 90, 104, 98, 71, 108, 107, 89, 88, 82, 108, 73, 69, 74, 112, 98, 109, 99, 103, 84, 87, 70, 119, 99, 121, 66, 114, 90, 88, 107, 117, 73, 69, 108, 117, 100, 109, 70, 115, 97, 87, 81, 103, 99, 109, 86, 122, 99, 71, 57, 122, 90, 83, 66, 111, 90, 87, 70, 107, 90, 88, 73, 103, 100, 109, 70, 115, 100, 87, 86, 122, 76, 103, 61, 61 }));
                    }

                    response.Headers.TryGetValue(StringDecoder.Decode(new byte[] { 1, 87, 67, 49, 71, 82, 67, 49, 78, 89, 88, 74, 114, 90, 88, 81, 61 }), out var headerValues);

                    var datacenter = string.Empty;
                    if (headerValues != null && headerValues.Count > 0)
                    {
                        datacenter = headerValues[0] ?? string.Empty;
                    }

                    var locale = BuildLocale(datacenter, this.label);

                    ++this.requestCount;

                    var result = new ExpiringAccessInfo(bingMapServicesUrl, in locale, analyticsHeaders, expiration);

                    this.cachedResult = result;

                    this.resultReceived?.Invoke(this, new AccessInfoEventArgs(result));
                }
                catch (RetrieverException e)
                {
                    if (e.InnerException != null && e.InnerException.Message.Contains(StringDecoder.Decode(new byte[] { 1, 78, 68, 65, 120, 73, 67, 104, 86, 98, 109, 70, 49, 100, 71, 104, 118, 99, 109, 108, 54, 90, 87, 81, 112 })))
                    {
                        throw new UnauthorizedAccessException(StringDecoder.Decode(new byte[] { 1, 83, 87, 53, 50, 89, 87, 120, 112, 90, 67, 66, 67, 97, 87, 53, 110, 73, 71, 116, 108, 101, 83, 52, 61 }), e);
                    }

                    throw;
                }
                finally
                {
                    this.serviceSemaphore.Release();
                }
            }
            else
            {
                this.serviceSemaphore.Release();
            }
        }

        if (!this.cachedResult.HasValue)
        {
            throw new InvalidOperationException(StringDecoder.Decode(new byte[] { 1, 86, 87, 53, 104, 89, 109, 120, 108, 73, 72, 82, 118, 73, 72, 74, 108, 100, 72, 74, 112, 100, 109, 85, 103, 99, 50, 86, 122, 99, 50, 108, 118, 98, 105, 66, 114, 90, 88, 107, 117 }));
        }

        return this.cachedResult.Value;
    }

    /// <summary>
    /// Clears the cached result.
    /// </summary>
    public void ClearResult()
    {
        this.cachedResult = null;
    }

    #endregion

    #region [Private Properties]

    private bool DoesCachedResultExist
    {
        get
        {
            if (this.cachedResult.HasValue)
            {
                return this.cachedResult.Value.IsValid;
            }

            return false;
        }
    }

    #endregion

    #region [Internal methods]

    internal static LookupKey BuildLocale(string xMsBmWmsRegion, string cloudInstanceIdToPin)
    {
        var original = xMsBmWmsRegion;
        var region = string.Empty;

        if (!string.IsNullOrWhiteSpace(original))
        {
            var lastIndex = original.LastIndexOf("-", StringComparison.Ordinal);

            region = original.Substring(lastIndex + 1);
        }

        var value = string.IsNullOrWhiteSpace(original) ? "en-us" : xMsBmWmsRegion;

        var country = cloudInstanceIdToPin;

        if (string.IsNullOrWhiteSpace(cloudInstanceIdToPin))
        {
            country = string.IsNullOrWhiteSpace(region) ? "us" : region;
        }
        else
        {
            var index = value.LastIndexOf("-", StringComparison.Ordinal);

            if (index > 0)
            {
                value = value.Substring(0, index + 1);
                value += cloudInstanceIdToPin;
            }
            else
            {
                value = cloudInstanceIdToPin;
            }
        }

        return new LookupKey(value, original, country, region);
    }
    #endregion
}
