/*
 * Reads lightweight session and contractor-session records for a date range, each list wrapped in
 * a ResultMessage so a failure can be reported instead of data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Yummy.Performance
{
    public interface ILightSessionQuery
    {
        Task<Yummy.Types.ResultMessage<IEnumerable<LightSession>>> GetSessionsAsync(DateTime startDate, DateTime endDate);
        Task<Yummy.Types.ResultMessage<IEnumerable<LightContractorSession>>> GetContractorSessionsAsync(DateTime startDate, DateTime endDate);
    }
}
