/*
 * Declares async pay run reads keyed mostly by YummyWeek: whether the run is done, summaries over
 * a week range, the pending run, and employees with pay pending, with and without location. It
 * also covers STP history, STP finals by financial year ending, STP runs by period and a
 * submission check for each contractor.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Payroll;

public interface IPayrunQuery
{
    Task<bool> IsPayrunDoneAsync(YummyWeek week);

    Task<IEnumerable<PayrunSummary>> GetPayrunSummariesAsync(YummyWeek start, YummyWeek end, bool stpOnly = false);

    Task<PayrunSummary> GetPendingAsync(YummyWeek week);

    Task<IEnumerable<EmployeePayPending>> GetEmployeesPayPendingAsync(YummyWeek week);

    Task<IEnumerable<EmployeePayPendingLocation>> GetEmployeesPayPendingLocationAsync(YummyWeek week);

    Task<IEnumerable<StpHistory>> GetStpHistoryAsync(YummyWeek week);

    /// <summary>
    /// Uses the 'stp_finalised' flag to determine
    /// </summary>
    /// <param name="fyEnding"></param>
    /// <returns></returns>
    Task<IEnumerable<StpHistory>> GetStpFinalsAsync(int fyEnding);

    Task<IEnumerable<StpRunVM>> GetStpRunsAsync(DateTime periodStart, DateTime periodEnd);

    Task<ResultMessage<bool>> HasSubmittedThisFY(int fyEnding, int contractorId);

}
