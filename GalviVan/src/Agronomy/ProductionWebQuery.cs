/*
 * Fetches a season's field production days from the web API at production/ followed by the
 * season's start year, passing 30 as the last argument.
 */
using Yummy.Agronomy;
using Yummy.Types;

namespace GalviVan.Agronomy;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

public class ProductionWebQuery : IProductionQuery
{
    const string path = "production";
    readonly YummyWebApiClient webapi;

    public ProductionWebQuery(YummyWebApiClient api)
    {
        this.webapi = api;
    }

    public async Task<IEnumerable<FieldProductionDay>> GetFieldProductionAsync(YummySeason season)
    {
        var resultMessage = await webapi.GetResultMessageAsync<IEnumerable<FieldProductionDay>>($"{path}/{season.SeasonStartDate.Year}", 30);

        // On failure this returns an empty list instead of the result message, so the failure
        // reason is not passed on.
        if (resultMessage.Success)
            return resultMessage.Result;
        return new List<FieldProductionDay>();
    }
}
