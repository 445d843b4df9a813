/*
 * Fetches pay items, pay item costs and flat pay items for a date range from the web API's
 * "payroll/…payslip" routes, optionally narrowed to one contractor. Each method formats both dates
 * as yyyy-MM-dd, which drops any time of day, and awaits the shared client. On success it returns
 * the result; on failure it throws with the server's message.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Payroll;

namespace GalviVan.Payroll;
public class PayItemPayslipWebQuery : IPayItemQuery
{
    const string path = "payroll";

    private readonly YummyWebApiClient apiClient;

    public PayItemPayslipWebQuery(YummyWebApiClient apiClient)
    {
        this.apiClient = apiClient;
    }

    public async Task<IEnumerable<PayItem>> GetPayItemsAsync(DateTime startDate, DateTime endDate, int? contractorId = null)
    {
        // A contractorId of 42 adds "/42" after the end date segment, while null adds no segment.
        var ctr = contractorId.HasValue ? $"/{contractorId}" : "";
        var result = await apiClient.GetExpectResultMessageAsync<IEnumerable<PayItem>>($"{path}/payitemspayslip/{startDate:yyyy-MM-dd}/{endDate:yyyy-MM-dd}{ctr}");
        if (result.Success) return result.Result;
        // Failure surfaces only as a plain Exception with the server's message text.
        throw new Exception(result.Message);
    }

    public async Task<IEnumerable<PayItemFlat>> GetCostsAsync(DateTime startDate, DateTime endDate, int? contractorId = null)
    {
        var ctr = contractorId.HasValue ? $"/{contractorId}" : "";
        var result = await apiClient.GetExpectResultMessageAsync<IEnumerable<PayItemFlat>>($"{path}/payitemcostspayslip/{startDate:yyyy-MM-dd}/{endDate:yyyy-MM-dd}{ctr}");
        if (result.Success) return result.Result;
        throw new Exception(result.Message);
    }

    public async Task<IEnumerable<PayItemFlat>> GetPayItemFlatsAsync(DateTime startDate, DateTime endDate, int? contractorId = null)
    {
        var ctr = contractorId.HasValue ? $"/{contractorId}" : "";
        var result = await apiClient.GetExpectResultMessageAsync<IEnumerable<PayItemFlat>>($"{path}/payitemflatspayslip/{startDate:yyyy-MM-dd}/{endDate:yyyy-MM-dd}{ctr}");
        if (result.Success) return result.Result;
        throw new Exception(result.Message);
    }

}
