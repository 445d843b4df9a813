/*
 * Fetches pay items, pay item costs and flat pay items for a date range from the web API's
 * "payroll/…live" routes, optionally narrowed to one contractor. Each method builds its route from
 * both dates formatted as yyyy-MM-dd and awaits the shared client. On success it returns the
 * result; on failure it throws with the server's message.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Payroll;

namespace GalviVan.Payroll;

public class PayItemLiveWebQuery : IPayItemQuery
{
    const string path = "payroll";

    private readonly YummyWebApiClient apiClient;

    public PayItemLiveWebQuery(YummyWebApiClient apiClient)
    {
        this.apiClient = apiClient;
    }

    public async Task<IEnumerable<PayItem>> GetPayItemsAsync(DateTime startDate, DateTime endDate, int? contractorId = null)
    {
        // A contractorId of 42 appends "/42" after the end date, while null appends nothing, so
        // the route then ends at the end date.
        var ctr = contractorId.HasValue ? $"/{contractorId}" : "";
        var result = await apiClient.GetExpectResultMessageAsync<IEnumerable<PayItem>>($"{path}/payitemslive/{startDate:yyyy-MM-dd}/{endDate:yyyy-MM-dd}{ctr}");
        if (result.Success) return result.Result;
        // A failed result becomes a plain Exception carrying only the server message, so callers
        // cannot tell kinds of failure apart by exception type.
        throw new Exception(result.Message);
    }

    public async Task<IEnumerable<PayItemFlat>> GetCostsAsync(DateTime startDate, DateTime endDate, int? contractorId = null)
    {
        var ctr = contractorId.HasValue ? $"/{contractorId}" : "";
        var result = await apiClient.GetExpectResultMessageAsync<IEnumerable<PayItemFlat>>($"{path}/payitemcostslive/{startDate:yyyy-MM-dd}/{endDate:yyyy-MM-dd}{ctr}");
        if (result.Success) return result.Result;
        throw new Exception(result.Message);
    }

    public async Task<IEnumerable<PayItemFlat>> GetPayItemFlatsAsync(DateTime startDate, DateTime endDate, int? contractorId = null)
    {
        var ctr = contractorId.HasValue ? $"/{contractorId}" : "";
        var result = await apiClient.GetExpectResultMessageAsync<IEnumerable<PayItemFlat>>($"{path}/payitemflatslive/{startDate:yyyy-MM-dd}/{endDate:yyyy-MM-dd}{ctr}");
        if (result.Success) return result.Result;
        throw new Exception(result.Message);
    }
}
