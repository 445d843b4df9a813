/*
 * Fetches all runner growers as one list from the web API in a single request, passing 30 as the
 * last argument.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.List;
using Yummy.Serialisation;
using Yummy.Sync;

namespace GalviVan.Agronomy;

public class RunnerGrowersWebQuery : IRunnerGrowerQuery
{
    private readonly YummyWebApiClient webApi;
    const string path = "runnergrower";

    public RunnerGrowersWebQuery(YummyWebApiClient webApi)
    {
        this.webApi = webApi;
    }

    public async Task<List<RunnerGrower>> GetAllAsync()
    {
        // Uses the literal path text rather than the path constant, although both hold the same
        // value.
        return await webApi.GetAsync<List<RunnerGrower>>($"runnergrower/all", 30);
    }
}
