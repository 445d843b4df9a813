/*
 * Reads hourly work sessions from the web API under the worksession path and reports the timesheet
 * table as its only source. Session lists and per-session worker data are fetched as concrete
 * types and re-typed to their interfaces. Rates are never fetched here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Performance;
using Yummy.Types;

namespace GalviVan.Performance
{
    public class HourlySessionWebQuery : ISessionQuery
    {
        const string path = "worksession";
        readonly YummyWebApiClient webapi;
        public HourlySessionWebQuery(YummyWebApiClient api)
        {
            this.webapi = api;
        }

        public WorkSourceTable[] SourceTables => new WorkSourceTable[] { WorkSourceTable.Timesheet };

        public async Task<ResultMessage<IEnumerable<ISessionStats>>> GetSessionsAsync(DateTime workDate)
        {
            // Only the date goes into the URL as yyyy-MM-dd, so two workDate values on the same
            // day with different times request the same sessions.
            var result = await webapi.GetExpectResultMessageAsync<IEnumerable<WorkSession>>($"{path}/hourlysessions/{workDate.ToString("yyyy-MM-dd")}/");
            // The ?. keeps a null result null, so a failed call keeps its success flag and message
            // but carries no list.
            return new ResultMessage<IEnumerable<ISessionStats>>(result.Success, result.Message, result.Result?.Cast<ISessionStats>());
        }

        public async Task<ResultMessage<IEnumerable<IPerfWorker>>> GetSessionDataAsync(WorkSessionVars sessionVars, bool trimEvents = false)
        {
            // trimEvents becomes part of the path through bool.ToString, giving True or False; the
            // session variables go in the MessagePack body.
            var resultMessage = await webapi.PostAsync<WorkSessionVars, IEnumerable<PerfWorker>>($"{path}/hourlysessiondata/{trimEvents}", sessionVars, Yummy.Serialisation.SerializationMethod.MsgPack, 10);
            return new ResultMessage<IEnumerable<IPerfWorker>>(resultMessage.Success, resultMessage.Message, resultMessage.Result?.Cast<IPerfWorker>());
        }

        public Task<ResultMessage<IEnumerable<Yummy.Payroll.SessionRate>>> GetRatesAsync(WorkSessionVars sessionVars)
        {
            // Returns an already-completed empty success without calling the API, so callers
            // always see zero rates.
            return Task.FromResult(ResultMessage<IEnumerable<Yummy.Payroll.SessionRate>>.Succeed(Array.Empty<Yummy.Payroll.SessionRate>()));
        }
    }
}
