/*
 * Fetches payroll cost rows for a date range, either one row set per pay period or a day-by-day
 * breakdown. Both methods swallow failure: an unsuccessful result becomes an empty list, so
 * callers cannot tell a failed request from a range with no costs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Payroll;

namespace GalviVan.Payroll;

public class PayrollCostWebQuery : IPayrollCostQuery
{
    private readonly YummyWebApiClient apiClient;

    public PayrollCostWebQuery(YummyWebApiClient apiClient)
    {
        this.apiClient = apiClient;
    }

    public async Task<IEnumerable<PayrollCosts>> GetPayPeriodsAsync(DateTime startDate, DateTime endDate)
    {
        // Both dates are formatted as yyyy-MM-dd, so any time of day on the arguments is not sent.
        var url = $"payrollcost/periods/{startDate:yyyy-MM-dd}/{endDate:yyyy-MM-dd}";

        var result = await apiClient.GetResultMessageAsync<IEnumerable<PayrollCosts>>(url);
        if (result.Success) return result.Result;

        return new List<PayrollCosts>();
    }

    /// <summary>
    /// returns a day by day breakdown of the payroll cost
    /// </summary>
    public async Task<IEnumerable<PayrollCosts>> GetDailyAsync(DateTime startDate, DateTime endDate)
    {
        var url = $"payrollcost/daily/{startDate:yyyy-MM-dd}/{endDate:yyyy-MM-dd}";

        var result = await apiClient.GetResultMessageAsync<IEnumerable<PayrollCosts>>(url);
        if (result.Success) return result.Result;

        return new List<PayrollCosts>();
    }

}
