/*
 * Fetches financial reports from the web API under the finance route, with one method per report.
 * Each method builds a path from the season start year, or from a start and end week, and appends
 * the refresh flag given at construction. It returns the result on success and an empty list
 * otherwise, so callers cannot tell a failed call from an empty report.
 */
using Yummy.Financial;
using Yummy.Types;

namespace GalviVan.Finance;

public class FinancialWebQuery(YummyWebApiClient api, bool refresh) : IFinancialQuery
{
    const string path = "finance";
    private readonly YummyWebApiClient webapi = api;
    /// <summary>
    /// Sent as the last path segment of every request; a bool renders as True or False in the
    /// interpolated path.
    /// </summary>
    private readonly bool refresh = refresh;

    #region IFinancialQuery Members

    public async Task<IEnumerable<CultivarIncome>> GetCultivarIncomeAsync(YummySeason season)
    {
        // The local path shadows the constant, which is why the constant is reached through the
        // class name.
        var path = $"{FinancialWebQuery.path}/cultivarincome/{season.SeasonStartDate.Year}/{refresh}";
        var m = await webapi.GetResultMessageAsync<IEnumerable<CultivarIncome>>(path, 180);

        if (m.Success)
        {
            return m.Result;
        }
        else
        {
            return new List<CultivarIncome>();
        }
    }

    public async Task<IEnumerable<DailyPickingPay>> GetDailyPickingPayAsync(YummySeason season)
    {
        var path = $"{FinancialWebQuery.path}/dailypickingpay/{season.SeasonStartDate.Year}/{refresh}";
        var m = await webapi.GetResultMessageAsync<IEnumerable<DailyPickingPay>>(path, 120);

        if (m.Success)
        {
            return m.Result;
        }
        else
        {
            return new List<DailyPickingPay>();
        }
    }

    public async Task<IEnumerable<ProductionSummaryWeek>> GetProductionSummaryWeeklyAsync(YummyWeek startWeek, YummyWeek endWeek)
    {
        // Weeks are sent as year and week-number pairs, start first; for example, weeks 10 to 12
        // of year Y give productionsummaryweekly/Y/10/Y/12 followed by the refresh flag.
        var path = $"{FinancialWebQuery.path}/productionsummaryweekly/{startWeek.Year}/{startWeek.Week}/{endWeek.Year}/{endWeek.Week}/{refresh}";
        var m = await webapi.GetResultMessageAsync<IEnumerable<ProductionSummaryWeek>>(path, 360);

        if (m.Success)
        {
            return m.Result;
        }
        else
        {
            return new List<ProductionSummaryWeek>();
        }
    }

    public async Task<IEnumerable<SalesTotalsWeek>> GetSalesTotalsWeeklyAsync(YummyWeek startWeek, YummyWeek endWeek)
    {
        var path = $"{FinancialWebQuery.path}/salestotalsweekly/{startWeek.Year}/{startWeek.Week}/{endWeek.Year}/{endWeek.Week}/{refresh}";
        var m = await webapi.GetResultMessageAsync<IEnumerable<SalesTotalsWeek>>(path, 180);

        if (m.Success)
        {
            return m.Result;
        }
        else
        {
            return new List<SalesTotalsWeek>();
        }
    }
    #endregion
}
