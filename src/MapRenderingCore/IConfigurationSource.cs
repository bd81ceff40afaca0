using System.Threading;
using System.Threading.Tasks;

/// <summary> A source of data generation ids: the latest one, and the one for a given request </summary>
internal interface IConfigurationSource
{
    Task<int> GetLatestGenerationIdAsync(CancellationToken cancellationToken = default(CancellationToken));

    Task<int> GetGenerationIdAsync(int generationId, ServiceRequest request, CancellationToken cancellationToken = default(CancellationToken));
}
