/*
 * Builds GET routes under work on the web API client for activities, clock-on lookups, piecework
 * batches and timesheet data. The public methods return deserialized values directly, while the
 * three explicit interface methods used for syncing return ResultMessage wrappers. Most calls ask
 * for Protobuf, but the clock-on, deleted and midnight lookups pass no serialization method.
 * Timestamps are written with a fixed pattern that has no offset. Optional timesheet filters are
 * sent as -1 for a missing id and as an empty segment for a missing station.
 */
using Yummy.Serialisation;
using Yummy.Sync;
using Yummy.Types;
using Yummy.Work;

namespace GalviVan.Work
{
    public partial class WorkWebQuery : IWorkQuery, ISequenceQuery<RawTimesheetRecord>, ITimeframeQuery<RawTimesheetRecord>
    {
        private const string path = "work";
        private readonly YummyWebApiClient webapi;

        public WorkWebQuery(YummyWebApiClient api)
        {
            webapi = api;
        }
        public async Task<IEnumerable<TimesheetActivity>> GetActivitiesAsync()
        {
            string method = $"{path}/activityp";
            var response = await webapi.GetAsync<IEnumerable<TimesheetActivityDto>>(method, SerializationMethod.Protobuf);
            // Maps each transferred activity to its domain type lazily, so the result is not
            // materialised here.
            return response.Select(a => a.ToReal());
        }

        public async Task<IEnumerable<int>> GetWorkersWhoClockedOnAsAsync(DateTime date, int activityId)
        {
            // Only the date part goes into the route; the time of day is dropped.
            var dateString = date.ToString("yyyy-MM-dd");
            return await webapi.GetAsync<IEnumerable<int>>($"{path}/workersclocked/{dateString}/{activityId}");
        }

        public async Task<IEnumerable<PieceworkBatch>> GetCustomPiecemealBatchesForWeekAsync(DateTime date)
        {
            var queryDate = date.ToString("yyyy-MM-dd");
            var method = $"{path}/piecemealbatch/{queryDate}";
            return await webapi.GetAsync<IEnumerable<PieceworkBatch>>(method, SerializationMethod.Protobuf);
        }

        public async Task<PieceworkBatch> GetCustomPiecemealBatchAsync(Guid batchId)
        {
            var method = $"{path}/piecemealbatchbyguid/{batchId}";
            return await webapi.GetAsync<PieceworkBatch>(method, SerializationMethod.Protobuf);
        }

        public async Task<IEnumerable<PieceworkBatch>> GetCustomPieceworkBatchesForPeriodAsync(DateTime start, DateTime end)
        {
            // Both ends are sent as dates only.
            var method = $"{path}/pieceworkbatch/{start:yyyy-MM-dd}/{end:yyyy-MM-dd}";
            return await webapi.GetAsync<IEnumerable<PieceworkBatch>>(method, SerializationMethod.Protobuf);
        }

        public async Task<IEnumerable<TimesheetRecord>> GetTimesheetAsync(DateTimeOffset startTime, DateTimeOffset endTime, int? employeeId, int? activityId, string station)
        {
            // The custom pattern has no offset specifier, so each DateTimeOffset is sent as its
            // own clock time with the offset left out.
            var start = startTime.ToString("yyyy-MM-ddTHH:mm:ss");
            var end = endTime.ToString("yyyy-MM-ddTHH:mm:ss");
            // Null filters become wildcards: for example, employeeId null, activityId 5 and
            // station null give work/timesheetpure/{start}/{end}/-1/5/ with a trailing empty
            // segment.
            var emp = (employeeId != null) ? employeeId.Value : -1;
            var acti = (activityId != null) ? activityId.Value : -1;
            var stat = station ?? "";
            var url = string.Format("{0}/timesheetpure/{1}/{2}/{3}/{4}/{5}", path, start, end, emp, acti, stat);
            return await webapi.GetAsync<IEnumerable<TimesheetRecord>>(url, SerializationMethod.Protobuf);
        }

        public async Task<IEnumerable<RawTimesheetRecord>> GetRawTimesheetAsync(DateTimeOffset startTime, DateTimeOffset endTime, int? employeeId, int? activityId, string station)
        {
            var start = startTime.ToString("yyyy-MM-ddTHH:mm:ss");
            var end = endTime.ToString("yyyy-MM-ddTHH:mm:ss");
            var emp = (employeeId != null) ? employeeId.Value : -1;
            var acti = (activityId != null) ? activityId.Value : -1;
            var stat = station ?? "";
            // Uses the same filter encoding as GetTimesheetAsync, but on the timesheet/raw route
            // that also backs GetPeriodAsync and PullSinceAsync.
            var url = string.Format("{0}/timesheet/raw/{1}/{2}/{3}/{4}/{5}", path, start, end, emp, acti, stat);
            return await webapi.GetAsync<IEnumerable<RawTimesheetRecord>>(url, SerializationMethod.Protobuf);

        }

        

        public async Task<IEnumerable<RawTimesheetRecord>> GetRawTimesheetAfterAsync(int sequenceId)
        {
            // Same route as the explicit PullAfterAsync, but this one returns the records without
            // a ResultMessage.
            var url = $"{path}/timesheet/raw/after/{sequenceId}";
            return await webapi.GetAsync<IEnumerable<RawTimesheetRecord>>(url, SerializationMethod.Protobuf);
        }

        public async Task<IEnumerable<TimesheetRecord>> GetTimesheetDeletedAsync(DateTimeOffset startTime, DateTimeOffset endTime)
        {
            var start = startTime.ToString("yyyy-MM-ddTHH:mm:ss");
            var end = endTime.ToString("yyyy-MM-ddTHH:mm:ss");
            // Only start and end are sent; no filters apply on this route.
            return await webapi.GetAsync<IEnumerable<TimesheetRecord>>(string.Format("{0}/timesheet/deleted/{1}/{2}", path, start, end));
        }

        public async Task<IEnumerable<TimesheetRecord>> GetPossibleMidnightClockOffMatchesAsync(DateTime workDate, int maxHours)
        {
            // Unlike the date-only routes, this one sends the full timestamp.
            var queryDate = workDate.ToString("yyyy-MM-ddTHH:mm:ss");
            return await webapi.GetAsync<IEnumerable<TimesheetRecord>>($"{path}/timesheet/midnight/{queryDate}/{maxHours}");
        }

        async Task<ResultMessage<IEnumerable<RawTimesheetRecord>>> ISequenceQuery<RawTimesheetRecord>.PullAfterAsync(int afterSequenceId, DateTime? since)
        {
            var url = $"{path}/timesheet/raw/after/{afterSequenceId}";
            return await webapi.GetResultMessageAsync<IEnumerable<RawTimesheetRecord>>(url, SerializationMethod.Protobuf);
        }

        /// <summary>
        /// Raw records of the period, every filter set to its wildcard value.
        /// </summary>
        async Task<ResultMessage<IEnumerable<RawTimesheetRecord>>> ITimeframeQuery<RawTimesheetRecord>.GetPeriodAsync(DateTime start, DateTime end)
        {
            var url = $"{path}/timesheet/raw/{start:yyyy-MM-ddTHH:mm:ss}/{end:yyyy-MM-ddTHH:mm:ss}/-1/-1/";
            return await webapi.GetResultMessageAsync<IEnumerable<RawTimesheetRecord>>(url, SerializationMethod.Protobuf);
        }

        async Task<ResultMessage<IEnumerable<RawTimesheetRecord>>> ITimeframeQuery<RawTimesheetRecord>.PullSinceAsync(DateTimeOffset since)
        {
            // Pulls from since up to the local clock at call time, with every filter set to its
            // wildcard, which is the same route GetRawTimesheetAsync builds.
            var start = since.ToString("yyyy-MM-ddTHH:mm:ss");
            var end = DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            var emp = -1;
            var acti = -1;
            var stat = "";
            var url = $"{path}/timesheet/raw/{start}/{end}/{emp}/{acti}/{stat}";
            return await webapi.GetResultMessageAsync<IEnumerable<RawTimesheetRecord>>(url, SerializationMethod.Protobuf);
        }
    }
}
