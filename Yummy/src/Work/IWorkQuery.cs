using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Yummy.Work
{
    // THOUGHT: the aim with syncro queries are to expose normal pull queries as
    //   well as changetracking queries without exposing implementation details.
    //   Pulling all records is not that important, pulling fhe last month is
    //   however, on site especially...

    /// <summary>
    /// Not Syncronous, just returns data for requests past date. And not including stuff after?
    /// </summary>
    public interface IWorkQuery
    {

        /// <summary>
        /// Note: Two reasons I don't want to syncronise this:
        /// 1) Management decided to wipe offsite, not sure it'll happen
        /// 2) Probably don't want to purge old entries, as definations may change
        /// Get all the activities available
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<TimesheetActivity>> GetActivitiesAsync();
        /// <summary>
        /// Ids of workers who clocked on to the given activity on the given date.
        /// </summary>
        Task<IEnumerable<int>> GetWorkersWhoClockedOnAsAsync(DateTime date, int activityId);
        /// <summary>
        /// The Piecemeal methods find batches by week or by Guid; the Piecework method uses an
        /// explicit period.
        /// </summary>
        Task<IEnumerable<PieceworkBatch>> GetCustomPiecemealBatchesForWeekAsync(DateTime date);
        Task<IEnumerable<PieceworkBatch>> GetCustomPieceworkBatchesForPeriodAsync(DateTime start, DateTime end);
        Task<PieceworkBatch> GetCustomPiecemealBatchAsync(Guid batchId);
        /// <summary>
        /// employeeId and activityId are nullable, and station is a plain string; each acts as a
        /// filter on the timesheet query.
        /// </summary>
        Task<IEnumerable<TimesheetRecord>> GetTimesheetAsync(DateTimeOffset startTime, DateTimeOffset endTime, int? employeeId, int? activityId,string station);
        Task<IEnumerable<RawTimesheetRecord>> GetRawTimesheetAsync(DateTimeOffset startTime, DateTimeOffset endTime, int? employeeId, int? activityId,string station);
        /// <summary>
        /// Raw timesheet rows after a sequence id, for pulling in order.
        /// </summary>
        Task<IEnumerable<RawTimesheetRecord>> GetRawTimesheetAfterAsync(int sequenceId);
        /// <summary>
        /// Timesheet records deleted within the given time window.
        /// </summary>
        Task<IEnumerable<TimesheetRecord>> GetTimesheetDeletedAsync(DateTimeOffset startTime, DateTimeOffset endTime);

        /// <summary>
        /// For a given date - provide a list of timesheetrecords who clocked on after midnight (always employees)
        /// </summary>
        /// <param name="workDate"></param>
        /// <param name="maxHours"></param>
        /// <returns></returns>
        Task<IEnumerable<TimesheetRecord>> GetPossibleMidnightClockOffMatchesAsync(DateTime workDate, int maxHours);
    }
}
