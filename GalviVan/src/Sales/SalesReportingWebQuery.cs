/*
 * Fetches per-day punnet sales for a season from the reporting API, using the calendar year of the
 * season's start date in the path.
 */
using Yummy.Types;
using Yummy.Sales;

namespace GalviVan.Sales;

public class SalesReportingWebQuery : ISalesReportingQuery
{
    private readonly YummyWebApiClient webapi;
    private const string path = "salesreporting";

    public SalesReportingWebQuery(YummyWebApiClient api)
    {
        webapi = api;
    }

    public async Task<IEnumerable<PunnetSaleDay>> GetPunnetSalesAsync(YummySeason season)
    {
        return await webapi.GetAsync<IEnumerable<PunnetSaleDay>>($"{path}/punnetsales/{season.SeasonStartDate.Year}");
    }
}
