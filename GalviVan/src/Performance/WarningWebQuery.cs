/*
 * Supplies warnings from the web API for sync. Only PullSinceAsync is supported; GetPeriodAsync
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Performance;

using Yummy.Serialisation;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Performance;

public class WarningWebQuery : ITimeframeQuery<Warning>
{
    const string path = "performance";
    private YummyWebApiClient webapi;

    public WarningWebQuery(YummyWebApiClient webapi)
    {
        this.webapi = webapi;
    }

    public Task<ResultMessage<IEnumerable<Warning>>> GetPeriodAsync(DateTime start, DateTime end)
    {
        // This throws at once when called instead of returning a faulted task.
        throw new NotSupportedException();
    }

    public async Task<ResultMessage<IEnumerable<Warning>>> PullSinceAsync(DateTimeOffset since)
    {
        // The path keeps only the date of since, so time of day and offset are dropped.
        return await webapi.GetResultMessageAsync<IEnumerable<Warning>>($"{path}/warning/period/{since:yyyy-MM-dd}");
    }
}
