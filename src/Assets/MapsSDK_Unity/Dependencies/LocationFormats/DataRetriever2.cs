using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// A <see cref="DataRetriever"/> that sends through an inner retriever and holds the configuration and the generation ids of a session.
/// </summary>
internal class DataRetriever2 : DataRetriever
{
    private readonly ConfigurationStore configuration;
    private readonly DataRetriever inner;
    private readonly Lazy<CoverageStore> generations;

    public DataRetriever2(ConfigurationStore configuration, DataRetriever inner, SessionSettings settings)
    {
        this.configuration = configuration;
        this.inner = inner;
        generations = new Lazy<CoverageStore>(() => new CoverageStore(settings, new FallbackConfigSource(configuration, new GenerationDataClient(this))));
    }

    public ConfigurationStore GetConfiguration()
    {
        return configuration;
    }

    public CoverageStore GetGenerations()
    {
        return generations.Value;
    }

    public override ClientSession CreateRestRequest(string userAgentName, Version userAgentVersion)
    {
        return inner.CreateRestRequest(userAgentName, userAgentVersion);
    }

    public override Task<ContentSourceBase> SendRequestAsync(string relativeUri, ClientSession restRequest = null,
        CancellationToken cancellationToken = default(CancellationToken))
    {
        return inner.SendRequestAsync(relativeUri, restRequest, cancellationToken);
    }

    public override Task<ContentSourceBase> SendWithParametersAsync<T>(string relativeUri, ClientSession restRequest = null,
        Dictionary<string, T> queryParameters = null, CancellationToken cancellationToken = default(CancellationToken))
    {
        return inner.SendWithParametersAsync(relativeUri, restRequest, queryParameters, cancellationToken);
    }
}
