/*
 * Two query contracts that return picker session performance stats for one worker: one takes no
 * dates, the other is bounded by a start and an end date.
 */
using System;
using System.Threading.Tasks;

namespace Yummy.Picking.Crunch
{
    #region IPickStatsQuery
    public interface IPickStatsQuery
    {
        Task<PickerSessionPerfStats> GetPickerStats(long workerId);
    }
    #endregion

    #region IWorkerStatsQuery
    public interface IWorkerStatsQuery
    {
        Task<PickerSessionPerfStats> GetPickingStats(long workerId, DateTime startDate, DateTime endDate);
    }
    #endregion
}
