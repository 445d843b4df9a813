/*
 * Maps the picking session endpoints of the web API onto ISessionQuery. GetSessionsAsync reads the
 * PickSession records for one work date as MessagePack. GetSessionDataAsync posts the session
 * variables as Json to get PerfPicker data, and GetRatesAsync posts them to get the session rates.
 * The replies are re-wrapped as interface types with Success and Message unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Performance;
using Yummy.Picking;
using Yummy.Payroll;
using Yummy.Types;
using Yummy.Serialisation;

namespace GalviVan.Performance;

public class PickSessionWebQuery : ISessionQuery
{
    const string path = "picksession";
    readonly YummyWebApiClient webapi;

    public PickSessionWebQuery(YummyWebApiClient api)
    {
        this.webapi = api;
    }

    public WorkSourceTable[] SourceTables => [WorkSourceTable.PickRecord];

    public async Task<ResultMessage<IEnumerable<ISessionStats>>> GetSessionsAsync(DateTime workDate)
    {
        ResultMessage<IEnumerable<PickSession>> result = await webapi.GetExpectResultMessageAsync<IEnumerable<PickSession>>($"{path}/sessions/{workDate:yyyy-MM-dd}/" , SerializationMethod.MessagePack, 30) ;
        return new ResultMessage<IEnumerable<ISessionStats>>(result.Success, result.Message, result.Result?.Cast<ISessionStats>());
    }

    public async Task<ResultMessage<IEnumerable<IPerfWorker>>> GetSessionDataAsync(WorkSessionVars sessionVars, bool trimEvents = false)
    {
        // trimEvents appears in the path as True or False.
        ResultMessage<IEnumerable<PerfPicker>> result = await webapi.PostAsync<WorkSessionVars, IEnumerable<PerfPicker>>($"{path}/pickerperfdata/{trimEvents}", sessionVars , SerializationMethod.Json, 10);
        // ToList copies the pickers into a list at once, unlike the lazy Cast in the other session
        // queries. The list is accepted as IEnumerable of IPerfWorker through covariance, because
        // PerfPicker converts to IPerfWorker; a null Result stays null.
        return new ResultMessage<IEnumerable<IPerfWorker>>(result.Success, result.Message, result.Result?.ToList());
    }

    public Task<ResultMessage<IEnumerable<SessionRate>>> GetRatesAsync(WorkSessionVars sessionVars)
    {
        return webapi.PostAsync<WorkSessionVars, IEnumerable<SessionRate>>("picksession/picksessionrates/", sessionVars, SerializationMethod.Json, 10);
    }
}
