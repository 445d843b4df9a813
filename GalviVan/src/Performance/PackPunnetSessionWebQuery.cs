/*
 * Maps the punnet-packing session endpoints of the web API onto ISessionQuery. GetSessionsAsync
 * reads the sessions of one work date, GetSessionDataAsync posts the session variables to get
 * per-packer data, and GetRatesAsync posts them to get the session rates. The first two re-wrap
 * the typed reply as a ResultMessage of interface types and carry Success and Message over
 * unchanged. Sessions are fetched as MessagePack, and the posts are sent as Json.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Performance;
using Yummy.Payroll;
using Yummy.Serialisation;
using Yummy.Types;

namespace GalviVan.Performance;

public class PackPunnetSessionWebQuery : ISessionQuery
{
    const string path = "packsession";
    readonly YummyWebApiClient webapi;

    public PackPunnetSessionWebQuery(YummyWebApiClient api)
    {
        this.webapi = api;
    }

    /// <summary>
    /// The collection expression builds a new one-element array on each read.
    /// </summary>
    public WorkSourceTable[] SourceTables => [WorkSourceTable.PackingPunnet];

    public async Task<ResultMessage<IEnumerable<ISessionStats>>> GetSessionsAsync(DateTime workDate)
    {
        ResultMessage<IEnumerable<Yummy.Packing.PackSession>> result = await webapi.GetExpectResultMessageAsync<IEnumerable<Yummy.Packing.PackSession>>($"{path}/punnetsessions/{workDate:yyyy-MM-dd}/" , SerializationMethod.MessagePack, 30) ;
        // Cast is lazy and ?. leaves the result null when the reply has none, so callers must
        // check for null before enumerating.
        return new ResultMessage<IEnumerable<ISessionStats>>(result.Success, result.Message, result.Result?.Cast<ISessionStats>());
    }

    public async Task<ResultMessage<IEnumerable<IPerfWorker>>> GetSessionDataAsync(WorkSessionVars sessionVars, bool trimEvents = false)
    {
        ResultMessage<IEnumerable<Yummy.Packing.PerfPacker>> result = await webapi.PostAsync<WorkSessionVars, IEnumerable<Yummy.Packing.PerfPacker>>($"{path}/perfpackerdata/{trimEvents}", sessionVars , SerializationMethod.Json, 10);
        return new ResultMessage<IEnumerable<IPerfWorker>>(result.Success, result.Message, result.Result?.Cast<IPerfWorker>());
    }

    public Task<ResultMessage<IEnumerable<SessionRate>>> GetRatesAsync(WorkSessionVars sessionVars)
    {
        return webapi.PostAsync<WorkSessionVars, IEnumerable<SessionRate>>("packsession/punnetsessionrates/", sessionVars, SerializationMethod.Json, 10);
    }
}
