using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Retrieves map data generation IDs from the remote service.
/// </summary>
internal class GenerationDataClient : IConfigurationSource
{
    private readonly ClientSession session;
    private readonly DataRetriever dataRetriever;
    private readonly SemaphoreSlim generationIdLock = new SemaphoreSlim(1);
    private int generationId;
    private bool generationIdRetrieved = false;

    private static readonly Dictionary<string, object> RemoteParameters = new Dictionary<string, object>()
    {
        { "subdomain", "0" }
    };

    /// <summary>
    /// Initializes a new instance of the <see cref="GenerationDataClient"/> class.
    /// </summary>
    /// <param name="dataRetriever">The <see cref="DataRetriever"/> used for requests.</param>
    public GenerationDataClient(DataRetriever dataRetriever)
    {
        this.dataRetriever = dataRetriever;

        // Parse the assembly version from the assembly-qualified type name.
        var qualifiedName = typeof(GenerationDataClient).AssemblyQualifiedName;
        var versionSpecStart = qualifiedName.IndexOf(", ", StringComparison.OrdinalIgnoreCase) + 2;
        var version = new AssemblyName(qualifiedName.Substring(versionSpecStart)).Version;

        session = RequestClient.CreateRestRequest("RemoteGenerationDataProvider", version);
    }

    /// <summary>
    /// Gets the client used for requests.
    /// </summary>
    public DataRetriever RequestClient => dataRetriever;

    /// <summary>
    /// Gets the latest generation ID. The value is retrieved once and cached.
    /// </summary>
    /// <returns>The current generation ID.</returns>
    public async Task<int> GetLatestGenerationIdAsync(CancellationToken cancellationToken = default(CancellationToken))
    {
        if (!generationIdRetrieved)
        {
            await generationIdLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                if (!generationIdRetrieved)
                {
                    var getIdAccess = await RequestClient.SendWithParametersAsync("generation\\id", session, RemoteParameters, cancellationToken).ConfigureAwait(false);
                    var id = await getIdAccess.ReadTextAsync(cancellationToken).ConfigureAwait(false);
                    if (!int.TryParse(id, out var parsedId))
                    {
                        throw new InvalidDataException();
                    }

                    generationId = parsedId;
                    generationIdRetrieved = true;
                }
            }
            finally
            {
                generationIdLock.Release();
            }
        }

        return generationId;
    }

    /// <summary>
    /// Requests the generation ID for the specified generation and request.
    /// </summary>
    /// <returns>The generation ID returned by the service.</returns>
    public async Task<int> GetGenerationIdAsync(int generationId, ServiceRequest request, CancellationToken cancellationToken = default(CancellationToken))
    {
        var generationParameters = new Dictionary<string, object>()
        {
            { "genId", generationId.ToString(System.Globalization.CultureInfo.InvariantCulture) },
            { "subdomain", "0" },
            { "generationType", request.EntryType },
        };

        if (request.UrlAttribute != null)
        {
            generationParameters.Add("attkey=attval", request.UrlAttribute);
        }

        var access = await RequestClient.SendWithParametersAsync("generation\\specific", session, generationParameters, cancellationToken).ConfigureAwait(false);

        var idString = await access.ReadTextAsync(cancellationToken).ConfigureAwait(false);

        if (!int.TryParse(idString, out var ret))
        {
            throw new InvalidDataException();
        }

        return ret;
    }
}
