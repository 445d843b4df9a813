/*
 * Maps the piecework session endpoints under the worksession path onto ISessionQuery. Sessions for
 * one work date come back as WorkSession records in MessagePack. Per-worker data and rates are
 * fetched by posting the session variables as Json. The typed replies are re-wrapped as interface
 * types, and Success and Message are carried through unchanged.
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

public class PieceSessionWebQuery : ISessionQuery
{
    const string path = "worksession";
    readonly YummyWebApiClient webapi;

    public PieceSessionWebQuery(YummyWebApiClient api)
    {
        this.webapi = api;
    }

    public WorkSourceTable[] SourceTables => [WorkSourceTable.Piecework];

    public async Task<ResultMessage<IEnumerable<ISessionStats>>> GetSessionsAsync(DateTime workDate)
    {
        // Only the date part of workDate goes into the path; a null Result passes through as null.
        ResultMessage<IEnumerable<WorkSession>> result = await webapi.GetExpectResultMessageAsync<IEnumerable<WorkSession>>($"{path}/piecesessions/{workDate:yyyy-MM-dd}/" , SerializationMethod.MessagePack, 30) ;
        return new ResultMessage<IEnumerable<ISessionStats>>(result.Success, result.Message, result.Result?.Cast<ISessionStats>());
    }

    public async Task<ResultMessage<IEnumerable<IPerfWorker>>> GetSessionDataAsync(WorkSessionVars sessionVars, bool trimEvents = false)
    {
        ResultMessage<IEnumerable<PerfWorker>> result = await webapi.PostAsync<WorkSessionVars, IEnumerable<PerfWorker>>($"{path}/piecesessiondata/{trimEvents}", sessionVars , SerializationMethod.Json, 10);
        // PerfWorker is cast lazily to IPerfWorker, so each cast happens only when the caller
        // enumerates the sequence.
        return new ResultMessage<IEnumerable<IPerfWorker>>(result.Success, result.Message, result.Result?.Cast<IPerfWorker>());
    }

    public Task<ResultMessage<IEnumerable<SessionRate>>> GetRatesAsync(WorkSessionVars sessionVars)
    {
        return webapi.PostAsync<WorkSessionVars, IEnumerable<SessionRate>>("worksession/piecesessionrates/", sessionVars, SerializationMethod.Json, 10);
    }
}
