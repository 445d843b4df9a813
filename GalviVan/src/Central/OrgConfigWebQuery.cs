/*
 * Reads the organisation configuration in force on a given day from orgconfig/{yyyy-MM-dd} and
 * exposes its GST and super rates. GetCurrentConfig turns a failed request into null. Both rate
 * methods turn that null into an InvalidOperationException that names the date.
 */
using System;
using System.Threading.Tasks;
using Yummy.Central;

namespace GalviVan.Central;

public class OrgConfigWebQuery : IOrgConfigQuery
{
    readonly YummyWebApiClient apiClient;
    readonly string path = "orgconfig";

    public OrgConfigWebQuery(YummyWebApiClient apiClient)
    {
        this.apiClient = apiClient;
    }

    public async Task<OrgConfig> GetCurrentConfig(DateTime asOfDate)
    {
        var res = await apiClient.GetResultMessageAsync<OrgConfig>($"{path}/{asOfDate:yyyy-MM-dd}");
        
        if (res.Success) {
            return res.Result;
        }
        else
            return null;
    }

    public async Task<decimal> GetGSTRateAsync(DateTime asOfDate)
    {
        // Because ?? applies to the whole expression, a retrieved config with no GST value also
        // throws.
        return (await GetCurrentConfig(asOfDate))?.GovernmentGST
            ?? throw new InvalidOperationException($"Organisation config could not be retrieved for {asOfDate:yyyy-MM-dd}.");
    }

    public async Task<decimal> GetSuperRateAsync(DateTime asOfDate)
    {
        var config = await GetCurrentConfig(asOfDate);
        if (config == null)
            throw new InvalidOperationException($"Organisation config could not be retrieved for {asOfDate:yyyy-MM-dd}.");
        // Unlike GST, a missing super rate on a retrieved config gives 0 rather than an exception.
        return config.SuperRate.GetValueOrDefault();
    }
}
