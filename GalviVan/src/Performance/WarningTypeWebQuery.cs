/*
 * Reads the full list of warning types from the performance endpoint, so a sync pulls all of them
 * in one call with no filter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Sync;
using Yummy.Types;
using Yummy.Performance;
using Yummy.List;

namespace GalviVan.Performance;

public class WarningTypeWebQuery : IBasicSyncQuery<WarningType>
{
    const string path = "performance";
    private readonly YummyWebApiClient webapi;

    public WarningTypeWebQuery(YummyWebApiClient webapi)
    {
        this.webapi = webapi;
    }

    public async Task<ResultMessage<IEnumerable<WarningType>>> PullAllAsync()
    {
        return await webapi.GetResultMessageAsync<IEnumerable<WarningType>>($"{path}/warningtypes");
    }
}
