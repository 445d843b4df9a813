/*
 * Queries payrun state for a week or a week range from the "payrun/" routes. It covers pending pay
 * per employee and per location, payrun summaries, pick rate overrides, STP history, finals and
 * runs, and whether a week's payrun is done. Every method except HasSubmittedThisFY turns a failed
 * result into an empty list, a zeroed pending summary or false, so failure reads the same as
 * "nothing there". HasSubmittedThisFY alone returns the ResultMessage itself.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Payroll;
using Yummy.Serialisation;
using Yummy.Types;

namespace GalviVan.Payroll;
public class PayrunWebQuery : IPayrunQuery
{
    const string payrunPath = "payrun";
    readonly YummyWebApiClient webapi;

    public PayrunWebQuery(YummyWebApiClient webapi)
    {
        this.webapi = webapi;
    }

    public async Task<IEnumerable<EmployeePayPending>> GetEmployeesPayPendingAsync(YummyWeek week)
    {
        // The week is encoded in the route as two segments, its Year and then its Week number.
        var result = await webapi.GetResultMessageAsync<IEnumerable<EmployeePayPending>>($"{payrunPath}/employeespaypending/{week.Year}/{week.Week}");
        if (result.Success) return result.Result;

        return new List<EmployeePayPending>();
    }

    public async Task<IEnumerable<EmployeePayPendingLocation>> GetEmployeesPayPendingLocationAsync(YummyWeek week)
    {
        var result = await webapi.GetResultMessageAsync<IEnumerable<EmployeePayPendingLocation>>($"{payrunPath}/employeespaypendinglocation/{week.Year}/{week.Week}", 180);
        if (result.Success) return result.Result;

        return new List<EmployeePayPendingLocation>();
    }

    public async Task<IEnumerable<PayrunSummary>> GetPayrunSummariesAsync(YummyWeek start, YummyWeek end, bool stpOnly = false)
    {
        // A request with stpOnly set to true is rejected before any request is sent; only the
        // default false is served.
        if (stpOnly)
            throw new ArgumentException("Yeah we don't do that here");
        // The range is sent as four segments: start year and week, then end year and week.
        var result = await webapi.GetResultMessageAsync<IEnumerable<PayrunSummary>>($"{payrunPath}/summaries/{start.Year}/{start.Week}/{end.Year}/{end.Week}");
        if (result.Success) return result.Result;

        return new List<PayrunSummary>();
    }

    public async Task<PayrunSummary> GetPendingAsync(YummyWeek week)
    {
        var result = await webapi.GetResultMessageAsync<PayrunSummary>($"{payrunPath}/pending/{week.Year}/{week.Week}", 100);
        if (result.Success) return result.Result;

        // On failure a placeholder summary for the same week is built with the default pay date
        // and three zero figures, so callers always receive a summary object rather than null.
        var payDate = PayrunSummary.GetDefaultPayDate(week);
        return new PayrunSummary(payDate, week, 0, 0, 0);
    }

    public async Task<IEnumerable<DailyPickRateOverride>> GetPickRateOverridesAsync(YummyWeek week)
    {
        var result = await webapi.GetResultMessageAsync<IEnumerable<DailyPickRateOverride>>($"{payrunPath}/pickrateoverrides/{week.Year}/{week.Week}");
        if (result.Success) return result.Result;

        return new List<DailyPickRateOverride>();
    }

    public async Task<bool> IsPayrunDoneAsync(YummyWeek week)
    {
        var result = await webapi.GetResultMessageAsync<bool>($"{payrunPath}/ispayrundone/{week.Year}/{week.Week}");
        // The result is false both when the server reports the payrun is not done and when the
        // request itself fails.
        return result.Success && result.Result;
    }

    public async Task<IEnumerable<StpHistory>> GetStpHistoryAsync(YummyWeek week)
    {
        var result = await webapi.GetResultMessageAsync<IEnumerable<StpHistory>>($"{payrunPath}/stphistory/{week.Year}/{week.Week}");
        if (result.Success) return result.Result;

        return new List<StpHistory>();
    }

    public async Task<IEnumerable<StpHistory>> GetStpFinalsAsync(int fyEnding)
    {
        var result = await webapi.GetResultMessageAsync<IEnumerable<StpHistory>>($"{payrunPath}/stpfinals/{fyEnding}");
        if (result.Success) return result.Result;

        return new List<StpHistory>();
    }

    public async Task<IEnumerable<StpRunVM>> GetStpRunsAsync(DateTime periodStart, DateTime periodEnd)
    {
        // ToString("yyyy-MM-dd") gives the same text as the format specifiers used elsewhere, so
        // only the date part reaches the route.
        var result = await webapi.GetResultMessageAsync<IEnumerable<StpRunVM>>($"{payrunPath}/stpruns/{periodStart.ToString("yyyy-MM-dd")}/{periodEnd.ToString("yyyy-MM-dd")}");
        if (result.Success) return result.Result;

        return new List<StpRunVM>();
    }

    public async Task<ResultMessage<bool>> HasSubmittedThisFY(int fyEnding, int contractorId)
    {
        // The ResultMessage is returned unchanged, with JSON serialisation requested, so callers
        // see the server's failure message.
        return await webapi.GetExpectResultMessageAsync<bool>($"{payrunPath}/hassubmitted/{fyEnding}/{contractorId}", SerializationMethod.Json);
    }
}
