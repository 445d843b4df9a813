/*
 * Fetches live payroll cost figures from the web API for a date range, grouped either by pay
 * period or by day. Both methods put the two dates into a GET path as yyyy-MM-dd, so any time of
 * day is dropped. When the call reports failure, they return an empty list rather than null, and
 * the message is discarded.
 */
using Yummy.Payroll;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;

namespace GalviVan.Payroll;

public class LiveWageCostWebQuery : IPayrollCostQuery
{
    private readonly YummyWebApiClient apiClient;

    public LiveWageCostWebQuery(YummyWebApiClient apiClient)
    {
        this.apiClient = apiClient;
    }

    public async Task<IEnumerable<PayrollCosts>> GetPayPeriodsAsync(DateTime startDate, DateTime endDate)
    {
        var request=$"payrollcost/live/periods/{startDate:yyyy-MM-dd}/{endDate:yyyy-MM-dd}";
        var result = await apiClient.GetResultMessageAsync<IEnumerable<PayrollCosts>>(request);
        if (result.Success)
            return result.Result;
        return new List<PayrollCosts>();
    }

    public async Task<IEnumerable<PayrollCosts>> GetDailyAsync(DateTime startDate, DateTime endDate)
    {
        var request = $"payrollcost/live/daily/{startDate:yyyy-MM-dd}/{endDate:yyyy-MM-dd}";
        var result = await apiClient.GetResultMessageAsync<IEnumerable<PayrollCosts>>(request);
        if (result.Success)
            return result.Result;
        return new List<PayrollCosts>();
    }
}
