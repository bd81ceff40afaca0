using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

public class ConfigTests
{
    private static readonly Version SdkVersion = new Version(1, 0);

    internal static Task<SessionClient> SignInAsync(StandIn service, string key, ConfigurationStore configuration) =>
        SessionClient.CreateAsync(key, ApiConstants.ClientId, ApiConstants.ClientName, SdkVersion, configuration);

    [Fact]
    public void ConfigurationIsFlattenedMergedAndReadAsUri()
    {
        var store = ConfigurationReader.Parse("{\"image\":{\"tile\":\"http://h/{tileId}\",\"gen\":5}}");
        store.Merge(ConfigurationReader.Parse("{\"image\":{\"gen\":\"6\"}}"));

        Assert.Equal("6", store.Get("image\\gen"));
        Assert.Equal(new Uri("http://h/0123"), store.GetUri("image\\tile", new Dictionary<string, string> { { "tileId", "0123" } }));
        Assert.Throws<ConfigurationException>(() => store.GetUri<string>("image\\tile", null));
        Assert.Throws<ConfigurationException>(() => ConfigurationReader.Parse("{\"a\":[1]}"));
    }

    [Fact]
    public void TemplatesExpandNestedAttributes()
    {
        var attributes = new OrderedDictionary { { "tf", "3dv3" }, { "ds", "b" } };
        var values = new Dictionary<string, object> { { "g", "3" }, { "attkey=attval", attributes } };

        Assert.Equal("x?g=3&tf=3dv3&ds=b", StringFormatter.FormatTemplate("x?g={g}{&{attkey}={attval}}", values));
        Assert.Equal("x?g=3", StringFormatter.FormatTemplate("x?g={g}{&{other}={attval}}", new Dictionary<string, object> { { "g", "3" } }));
        Assert.Throws<KeyNotFoundException>(() => StringFormatter.FormatTemplate("x?g={missing}", values));
    }

    [Fact]
    public void RewriteRulesRouteRequestsAndPassOthersThrough()
    {
        var settings = new SessionSettings();
        settings.SetEnabled(true);
        settings.SetRewriteRules(RouteRewriteRules.RewriteRules);
        var seen = new List<ServiceRequest>();
        var store = new CoverageStore(settings, new RecordingSource(seen));

        store.GetVersionAsync(new ServiceRequest("image\\generation", new OrderedDictionary { { ApiConstants.LanguageParameter, ApiConstants.RegionalLanguageValue } })).Wait();
        store.GetVersionAsync(new ServiceRequest("image\\generation", new OrderedDictionary { { ApiConstants.ViewModeParameter, ApiConstants.ViewModeValue } })).Wait();
        store.GetVersionAsync(new ServiceRequest("image\\generation", new OrderedDictionary { { ApiConstants.MapStyleParameter, ApiConstants.MapStyleValue } })).Wait();
        store.GetVersionAsync(new ServiceRequest("image\\generation", new OrderedDictionary { { ApiConstants.TerrainParameter, ApiConstants.TerrainValue } })).Wait();
        store.GetVersionAsync(new ServiceRequest("image\\generation")).Wait();
        store.GetVersionAsync(new ServiceRequest("image\\generation")).Wait();

        Assert.Equal(new[] { ApiConstants.RegionalLanguageTarget, ApiConstants.ViewModeTarget, ApiConstants.MapStyleTarget, ApiConstants.TerrainTarget, "image\\generation" },
            seen.ConvertAll(r => r.EntryType));
    }

    [Fact]
    public async Task GenerationIdIsPinnedOrFetched()
    {
        using (var service = new StandIn())
        {
            var configuration = service.Configuration();
            configuration.Set("rvfo", "42");
            var client = await SignInAsync(service, service.Key, configuration);

            Assert.Equal(42, await client.GetGenerations().GetVersionAsync(new ServiceRequest("rvfo")));
            Assert.Equal(12, await client.GetGenerations().GetVersionAsync(new ServiceRequest("mtx", new OrderedDictionary { { "tf", "3dv3" } })));
            await Assert.ThrowsAsync<RetrieverException>(() => client.GetGenerations().GetVersionAsync(new ServiceRequest("odvs")));
        }
    }

    [Fact]
    public void TimingScopesAreRecordedAndSummarized()
    {
        string name = "ConfigTests." + Guid.NewGuid();
        TelemetryHub.SetSink(new TimingTelemetrySink());
        TelemetryHub.Enable();
        using (TelemetryHub.StartScope(name))
        {
            Thread.Sleep(5);
        }

        TelemetryHub.Disable();
        using (TelemetryHub.StartScope(name))
        {
        }

        var summary = MetricsCollector.Instance.GetSummary(name);
        Assert.Equal(1, summary.Count);
        Assert.True(summary.Minimum >= 4 && summary.Maximum == summary.Average);
    }

    [Fact]
    public async Task SignInGivesSessionAndRenewsItWhenExpired()
    {
        using (var service = new StandIn(sessionSeconds: 1))
        {
            var client = await SignInAsync(service, service.Key, service.Configuration(remote: true));
            var first = await client.GetStore().GetResultAsync();
            Assert.Equal(new[] { "imagery", "models" }, first.Tags);
            Assert.Equal("us", first.Segment);

            await Task.Delay(2100);
            var second = await client.GetStore().GetResultAsync();
            Assert.NotEqual(first.Name, second.Name);
            Assert.Equal(2, client.GetStore().GetRequestCount());
        }
    }

    [Fact]
    public async Task GetThroughApiClientNeedsTheSessionHeader()
    {
        using (var service = new StandIn())
        {
            var configuration = service.Configuration(remote: true);
            var client = await SignInAsync(service, service.Key, configuration);
            var session = await client.GetStore().GetResultAsync();
            var api = new ApiClient(configuration);
            var parameters = new Dictionary<string, string> { { "name", "hello" } };

            var request = api.CreateRestRequest("ConfigTests", SdkVersion);
            request.SetHeader("x-BM-Key", session.Name);
            var response = await api.SendWithParametersAsync("data\\echo", request, parameters);

            Assert.Equal("hello", await response.ReadTextAsync());
            await Assert.ThrowsAsync<RetrieverException>(() => api.SendWithParametersAsync("data\\echo", api.CreateRestRequest("ConfigTests", SdkVersion), parameters));
        }
    }

    [Fact]
    public async Task SessionInitializerSignsInOrReportsTheKey()
    {
        var logs = new List<string>();
        UnityEngine.Application.LogCallback log = (message, trace, type) => { lock (logs) logs.Add(type + ": " + message); };
        UnityEngine.Application.logMessageReceived += log;
        using (var service = new StandIn())
        {
            Microsoft.Maps.Unity.MapSession.ServiceAddress = service.Host.BaseAddress;
            try
            {
                var accepted = new SessionInitializer(service.Key, Validator(service.Key), "us");
                Assert.NotNull(await accepted.WaitForClientAsync());
                Assert.Equal("US", await accepted.GetSessionKeyAsync());

                var refusedValidator = Validator("made-up-key");
                Assert.Null(await new SessionInitializer("made-up-key", refusedValidator, "us").WaitForClientAsync());
                refusedValidator.ValidateKey();

                Assert.Null(await new SessionInitializer(" ", Validator(" "), "us").WaitForClientAsync());
            }
            finally
            {
                Microsoft.Maps.Unity.MapSession.ServiceAddress = null;
                UnityEngine.Application.logMessageReceived -= log;
            }
        }

        Assert.Single(logs, "Error: The MapSession's developer key is invalid. Provide a valid key in the MapSession inspector.");
        Assert.Contains("Warning: The MapSession's developer key is missing. Provide a key in the MapSession inspector.", logs);
    }

    private static DeveloperKeyValidator Validator(string key) =>
        new DeveloperKeyValidator(new Microsoft.Maps.Unity.MapSession { DeveloperKey = key }, new UnityEngine.GameObject("MapSession"));

    private sealed class RecordingSource : IConfigurationSource
    {
        private readonly List<ServiceRequest> seen;

        public RecordingSource(List<ServiceRequest> seen) => this.seen = seen;

        public Task<int> GetLatestGenerationIdAsync(CancellationToken cancellationToken = default) => Task.FromResult(1);

        public Task<int> GetGenerationIdAsync(int generationId, ServiceRequest request, CancellationToken cancellationToken = default)
        {
            seen.Add(request);
            return Task.FromResult(seen.Count);
        }
    }
}
