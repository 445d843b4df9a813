/*
 * Reads punnet types, their pay rates and packaging costs from the web API under the punnettype
 * route.
 */
using Yummy.List;
using Yummy.Packing;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Lists;

public class PunnetTypeWebQuery : IBasicSyncQuery<PunnetType>, IPunnetTypeQuery
{
    const string path = "punnettype";

    private readonly YummyWebApiClient webapi;

    public PunnetTypeWebQuery(YummyWebApiClient api) 
    { 
        webapi = api;
    }

    public async Task<IEnumerable<PunnetType>> GetAllAsync()
    {
        return await webapi.GetAsync<IEnumerable<PunnetType>>($"{path}/", 30);
    }

    public async Task<PunnetType> GetAsync(int key)
    {
        var all = await GetAllAsync();
        // Fetches the whole list on each call and picks the match; First throws
        // InvalidOperationException when no punnet type has the key.
        return all.First(a => a.PunnetTypeId == key);
    }

    public Task<ResultMessage<IEnumerable<PunnetPayRate>>> GetRatesAsync()
    {
        // Rates and costs request protobuf binary, while PullAllAsync requests JSON.
        return webapi.GetExpectResultMessageAsync<IEnumerable<PunnetPayRate>>($"{path}/rates", Yummy.Serialisation.SerializationMethod.ProtoBufferBinary);
    }

    public Task<ResultMessage<IEnumerable<PackagingCost>>> GetPackagingCostsAsync()
    {
        return webapi.GetExpectResultMessageAsync<IEnumerable<PackagingCost>>($"{path}/costs", Yummy.Serialisation.SerializationMethod.ProtoBufferBinary);
    }

    public async Task<ResultMessage<IEnumerable<PunnetType>>> PullAllAsync()
    {
        return await webapi.GetResultMessageAsync<IEnumerable<PunnetType>>(path, Yummy.Serialisation.SerializationMethod.Json, 30);
    }

}
