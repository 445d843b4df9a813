/*
 * Fetches work details for one named work source from the web API, building the URL from the
 * source's slug, the date range and three collapse flags, and decoding the binary-serialised
 * response.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Serialisation;
using Yummy.Types;
using Yummy.Work;

namespace GalviVan.Work;

public class WorkSourceWebQuery : IWorkSource
{
    private const string path= "workreport";
    private readonly YummyWebApiClient webapi;
    protected readonly string name, slug;

    public WorkSourceWebQuery(YummyWebApiClient api, string name, string slug)
    {
        webapi = api;
        this.name = name;
        this.slug = slug;
    }

    public string Name => name;

    public async Task<IEnumerable<WorkDetails>> GetWorkDetail( IDateRange dateRange, bool collapsePeriod = false, bool collapseEmployeeId=false, bool collapseRate=false)
    {
        // With slug "hourly" and default flags this gives
        // workreport/hourly/{start}/{end}/False/False/False, with both dates as yyyy-MM-dd and the
        // flags written as True or False.
        var path = $"{WorkSourceWebQuery.path}/{slug}/{dateRange.StartDate:yyyy-MM-dd}/{dateRange.EndDate:yyyy-MM-dd}/{collapsePeriod}/{collapseEmployeeId}/{collapseRate}";
        return await
            webapi.GetAsync<IEnumerable<WorkDetails>>(path,SerializationMethod.Binary);
    }
}
