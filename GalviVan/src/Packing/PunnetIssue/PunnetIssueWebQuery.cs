/*
 * Fetches packing punnet records, pay-run state, packed-versus-sold rows and packer totals from
 * the web API, building each route from a base path plus dates written as yyyy-MM-dd. The session
 * queries POST the session variables; all other queries use GET. The week and totals queries turn
 * an unsuccessful reply into an empty array or a default state. The session, period, change and
 * deletion queries return the ResultMessage as it is, so callers can see failures. PullSinceAsync
 * is a thin wrapper over GetPeriodAsync.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Packing.PunnetIssue;
using Yummy.Payroll;
using Yummy.Performance;
using Yummy.Serialisation;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Packing.PunnetIssue;

public class PunnetIssueWebQuery : IPunnetIssueQuery, IRegularQuery<PackingPunnet, Guid>, ITimeframeQuery<PackingPunnet>
{
    /// <summary>
    /// Route prefix for most calls. GetOpeningsAsync and GetClosingsAsync spell out the same prefix
    /// themselves, so changing this constant does not move them.
    /// </summary>
    private const string path = "punnetissue";

    private readonly YummyWebApiClient webapi;

    public PunnetIssueWebQuery(YummyWebApiClient api) { webapi = api; }
    public async Task<ResultMessage<IEnumerable<PackingPunnet>>> GetPackingPunnetsAsync(WorkSessionVars sessionVars)
    {
        return await webapi.PostAsync<WorkSessionVars, IEnumerable<PackingPunnet>>($"{path}/packingpunnetsession", sessionVars);
    }

    public Task<ResultMessage<IEnumerable<PackingPunnet>>> GetPreviousClosingsAsync(WorkSessionVars sessionVars)
    {
        return webapi.PostAsync<WorkSessionVars, IEnumerable<PackingPunnet>>($"{path}/sessionpreviousclosings", sessionVars);
    }
    /// <summary>
    /// Any failed or unsuccessful reply is read as NotApplicable rather than raised as an error.
    /// </summary>
    public async Task<PayRunState> GetPayRunStateAsync(YummyWeek week) =>
        (await this.webapi.GetResultMessageAsync<PayRunState>($"{path}/payrunstate/{week.Date.ToString("yyyy-MM-dd")}")) is { Success: true, Result: var p}
            ? p
            : PayRunState.NotApplicable;

    /// <summary>
    /// Rows come back as ExpandoObjects and are returned as plain objects, so their fields are
    /// whatever the server sends. ToArray copies the rows out of the reply.
    /// </summary>
    public async Task<IEnumerable<object>> GetPackedVsSoldAsync(YummyWeek week) =>
        (await this.webapi.GetResultMessageAsync<IEnumerable<ExpandoObject>>($"{path}/comparetosold/{week.Date:yyyy-MM-dd}")) is { Success: true, Result: var r}
            ? r.ToArray()
            : [];

    /// <summary>
    /// Needs SuccessWithValue rather than the Success check used above before the result is taken.
    /// </summary>
    public async Task<IEnumerable<PackerTotal>> GetPackerTotalsAsync(DateTime start, DateTime end) =>
        (await this.webapi.GetExpectResultMessageAsync<IEnumerable<PackerTotal>>($"{path}/totals/{start:yyyy-MM-dd}/{end:yyyy-MM-dd}")) is { SuccessWithValue: true, Result: var r}
            ? r.ToArray()
            : [];

    public async Task<IEnumerable<PackingPunnet>> GetPackingPunnetsAsync(YummyWeek week)
    => (await webapi.GetExpectResultMessageAsync<IEnumerable<PackingPunnet>>($"{path}/packingpunnetweek/{week.Date.ToString("yyyy-MM-dd")}")) 
        is  {SuccessWithValue : true, Result : var res}
            ? res.ToArray()
            : [];

    /// <summary>
    /// Unlike the week query above, the result is passed back as received, without being copied to
    /// an array.
    /// </summary>
    public async Task<IEnumerable<PackingPunnet>> GetOpeningsAsync(YummyWeek week)
    => (await webapi.GetResultMessageAsync<IEnumerable<PackingPunnet>>("punnetissue/openings/" + week.Date.ToString("yyyy-MM-dd")))
        is { SuccessWithValue: true, Result: var res }
            ? res
            : [];

    public async Task<IEnumerable<PackingPunnet>> GetClosingsAsync(YummyWeek week)
     => (await webapi.GetResultMessageAsync<IEnumerable<PackingPunnet>>("punnetissue/closings/" + week.Date.ToString("yyyy-MM-dd")))
        is { SuccessWithValue: true, Result: var res }
            ? res
            : [];

    /// <summary>
    /// Only the date of sinceModifiedTime is sent, followed by its offset in hours. For example,
    /// 14:30 at +10:00 becomes "yyyy-MM-dd/10", so the time of day is not part of the request.
    /// </summary>
    public Task<ResultMessage<IEnumerable<PackingPunnet>>> PullChangesAsync(DateTimeOffset sinceModifiedTime, DateTimeOffset windowStart) => webapi.GetExpectResultMessageAsync<IEnumerable<PackingPunnet>>($"{path}/pullchanges/{sinceModifiedTime:yyyy-MM-dd}/{sinceModifiedTime.Offset.TotalHours}/{windowStart:yyyy-MM-dd}");
    
    /// <summary>
    /// Both bounds are formatted as dates only, so any time of day on start or end is not sent.
    /// </summary>
    public Task<ResultMessage<IEnumerable<PackingPunnet>>> GetPeriodAsync(DateTime start, DateTime end)
    {
        return webapi.GetExpectResultMessageAsync<IEnumerable<PackingPunnet>>($"{path}/packingpunnetperiod/{start:yyyy-MM-dd}/{end:yyyy-MM-dd}");
    }

    public Task<ResultMessage<IEnumerable<Guid>>> GetDeletedAsync(DateTimeOffset since)
    {
        // Unlike pullchanges, this route carries the time to milliseconds and the offset in hours.
        // It also passes the serialization method and a value of 30 explicitly.
        return webapi.GetResultMessageAsync<IEnumerable<Guid>>($"{path}/deletions/{since:yyyy-MM-ddTHH:mm:ss.fff}/{since.Offset.TotalHours}", SerializationMethod.Json, 30);

    }

    public Task<ResultMessage<IEnumerable<PackingPunnet>>> PullSinceAsync(DateTimeOffset since)
    {
        // Uses only the date part of since, local clock: the range runs from since.LocalDateTime to
        // one day past now, so records stamped later today are still included.
        return GetPeriodAsync(since.LocalDateTime, DateTime.Now.AddDays(1));
    }
}
