/*
 * Implements the connection query over the central API. It fetches an organisation's connection
 * settings as a JSON dictionary from connection/{orgCode} and wraps them in a Connections object.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Central;
using Yummy.Serialisation;

namespace GalviVan.Central;

public class ConnectionsWebQuery : IConnectionQuery
{
    private readonly YummyWebApiClient centralApiClient;
    private readonly string path = "connection";

    public ConnectionsWebQuery(YummyWebApiClient centralApiClient)
    {
        this.centralApiClient = centralApiClient;
    }

    public async Task<Connections> GetConnectionsAsync(string orgCode)
    {
        return new Connections(
            await centralApiClient.GetAsync<Dictionary<string, string>>($"{path}/{orgCode}", SerializationMethod.Json, 8));
    }

    public Task<string> GetFarmBlobTokenAsync(string orgCode)
    {
        throw new System.NotImplementedException();
    }

    public Task<string> GetPassportOCRBlobTokenAsync(string orgCode)
    {
        throw new System.NotImplementedException();
    }

    public Task<string> GetWorkerBlobTokenAsync(long workerId)
    {
        throw new System.NotImplementedException();
    }
}
