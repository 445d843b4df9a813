/*
 * Declares async lookups of an organisation's Connections and of blob token strings keyed by
 * organisation code or worker id.
 */
using System.Threading.Tasks;

namespace Yummy.Central;

public interface IConnectionQuery
{
    Task<Connections> GetConnectionsAsync(string orgCode);

    Task<string> GetPassportOCRBlobTokenAsync(string orgCode);


    Task<string> GetWorkerBlobTokenAsync(long workerId);

    Task<string> GetFarmBlobTokenAsync(string orgCode);
}
