/*
 * Maps the tray-packing session endpoints of the web API onto ISessionQuery, in the same shape as
 * the punnet query but with tray paths. Sessions of a work date come back as WorkSession records
 * in MessagePack. Per-packer data and rates are fetched by posting the session variables as Json.
 * Replies are re-wrapped as interface types, keeping Success and Message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Performance;
using Yummy.Payroll;
using Yummy.Types;
using Yummy.Serialisation;

namespace GalviVan.Performance;

public class PackTraySessionWebQuery : ISessionQuery
{
    const string path = "packsession";
    readonly YummyWebApiClient webapi;

    public PackTraySessionWebQuery(YummyWebApiClient api)
    {
        this.webapi = api;
    }

    public WorkSourceTable[] SourceTables => [WorkSourceTable.PackingTray];

    public async Task<ResultMessage<IEnumerable<ISessionStats>>> GetSessionsAsync(DateTime workDate)
    {
        // The yyyy-MM-dd format keeps only the calendar date of workDate, so any time of day never
        // reaches the server.
        ResultMessage<IEnumerable<WorkSession>> result = await webapi.GetExpectResultMessageAsync<IEnumerable<WorkSession>>($"{path}/traysessions/{workDate:yyyy-MM-dd}/" , SerializationMethod.MessagePack, 30) ;
        return new ResultMessage<IEnumerable<ISessionStats>>(result.Success, result.Message, result.Result?.Cast<ISessionStats>());
    }

    public async Task<ResultMessage<IEnumerable<IPerfWorker>>> GetSessionDataAsync(WorkSessionVars sessionVars, bool trimEvents = false)
    {
        // trimEvents enters the path through bool.ToString, so the last segment reads True or
        // False.
        ResultMessage<IEnumerable<Yummy.Packing.PerfPacker>> result = await webapi.PostAsync<WorkSessionVars, IEnumerable<Yummy.Packing.PerfPacker>>($"{path}/traypackersessiondata/{trimEvents}", sessionVars , SerializationMethod.Json, 10);
        // A null Result stays null, and the Cast is only applied when the sequence is enumerated.
        return new ResultMessage<IEnumerable<IPerfWorker>>(result.Success, result.Message, result.Result?.Cast<IPerfWorker>());
    }

    public Task<ResultMessage<IEnumerable<SessionRate>>> GetRatesAsync(WorkSessionVars sessionVars)
    {
        return webapi.PostAsync<WorkSessionVars, IEnumerable<SessionRate>>("packsession/traysessionrates/", sessionVars, SerializationMethod.Json, 10);
    }
}
