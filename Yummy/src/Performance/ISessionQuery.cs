/*
 * Lists the work sessions on a date, then reads worker data and rates for one session chosen by
 * its WorkSessionVars. Every result comes wrapped in a ResultMessage.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Payroll;
using Yummy.Types;

namespace Yummy.Performance
{
    public interface ISessionQuery
    {
        Task<ResultMessage<IEnumerable<ISessionStats>>> GetSessionsAsync(DateTime workDate);
        Task<ResultMessage<IEnumerable<IPerfWorker>>> GetSessionDataAsync(WorkSessionVars sessionVars, bool trimEvents = false);
        Task<ResultMessage<IEnumerable<SessionRate>>> GetRatesAsync(WorkSessionVars sessionVars);
        WorkSourceTable[] SourceTables { get; }
    }
}
