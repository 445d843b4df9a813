/*
 * Holds per-day performance records for tray packers and a composite session query. PerfTrayPacker
 * and PerfPacked summarise packed tray counts into totals, weights and pay. FullSessionQuery wraps
 * several session queries. It fans session listing out to all of them, and routes data and rate
 * requests to the first query whose source tables include the requested table. Activities load
 * once from the activity query on first use, before a routed call.
 */
using Yummy.Payroll;
using Yummy.Types;
using Yummy.Work;

namespace Yummy.Performance
{
    public class PerfTrayPacker
    {
        /// <summary>
        /// PerfTrayPacker is an immutable summary of one packer's day. PayPerHour is the only value
        /// stored at construction; the other totals are recomputed from PackedTrayCounts on each
        /// read.
        /// </summary>
        public PerfTrayPacker(DateTime workDate,
                              int employeeId,
                              double? hoursPacking,
                              int warningsReceived,
                              int warningsIssued,
                              int? experience,
                              string contractorName,
                              string employeeName,
                              PackedTrayCount[] packedTrayCounts,
                              double? wasteKgs)
        {
            this.WorkDate = workDate;
            this.EmployeeId = employeeId;
            this.HoursPacking = hoursPacking;
            this.WarningsReceived = warningsReceived;
            this.WarningsIssued = warningsIssued;
            this.Experience = experience;
            this.ContractorName = contractorName;
            this.EmployeeName = employeeName;
            this.PackedTrayCounts = packedTrayCounts;
            this.WasteKgs = wasteKgs;
            // Must stay after PackedTrayCounts is assigned, since Pay reads it. Pay of 150 over
            // 7.5 hours gives 20. Null or zero hours give 0.
            this.PayPerHour = HoursPacking.GetValueOrDefault() > 0 ? this.Pay / (decimal)HoursPacking.Value : 0M;
        }

        public DateTime WorkDate { get; private set; }
        public int EmployeeId { get; private set; }
        public double? HoursPacking { get; private set; }
        public int WarningsReceived { get; private set; }
        public int WarningsIssued { get; private set; }
        public int? Experience { get; private set; }
        public string ContractorName { get; private set; }
        public string EmployeeName { get; private set; }
        public PackedTrayCount[] PackedTrayCounts { get; private set; }
        public double? WasteKgs { get; private set; }
        public int TotalTrays => PackedTrayCounts.Sum(a => a.NumberPacked);
        public double PackedKgs => PackedTrayCounts.Sum(a => a.Punnet.Weight * a.Punnet.DefaultTrayCount * a.NumberPacked / 1000d);
        /// <summary>
        /// A fraction of all handled weight, not a percentage: 5 kg waste with 95 kg packed gives
        /// 0.05. It is null when nothing was packed, and also when WasteKgs is null, through lifted
        /// double arithmetic.
        /// </summary>
        public double? WastePercent => PackedKgs > 0 ? this.WasteKgs / (this.PackedKgs + this.WasteKgs) : null;
        /// <summary>
        /// Trays whose punnet has no PayPerTray contribute nothing to pay.
        /// </summary>
        public decimal Pay => PackedTrayCounts.Sum(a => (decimal)a.NumberPacked * a.Punnet.PayPerTray.GetValueOrDefault());
        public decimal PayPerHour { get; private set; }
    }

    public class PerfPacked
    {
        public PerfPacked(DateTime workDate, PackedTrayCount[] packedTrays)
        {
            this.WorkDate = workDate;
            this.PackedTrayCounts = packedTrays;
        }

        public DateTime WorkDate { get; private set; }
        public PackedTrayCount[] PackedTrayCounts { get; private set; }
        public int TotalTrays => PackedTrayCounts.Sum(a => a.NumberPacked);
        public double PackedWeight => PackedTrayCounts.Sum(a => a.Punnet.Weight * a.Punnet.DefaultTrayCount / 1000d);
    }
    
    /// <summary>
    /// Composite over the given session queries. The params array is copied into a list so later
    /// changes to the caller's array do not affect it.
    /// </summary>
    public class FullSessionQuery(IActivityQuery activityQuery, params ISessionQuery[] queries) : ISessionQuery
    {
        private readonly IEnumerable<ISessionQuery> queries = new List<ISessionQuery>(queries);
        private readonly IActivityQuery activityQuery = activityQuery;

        /// <summary>
        /// Cached on the first routed call by setup and never refreshed for the life of this
        /// instance.
        /// </summary>
        IEnumerable<TimesheetActivity> activities;

        /// <summary>
        /// Concatenates every inner query's tables. A table listed by two queries appears twice,
        /// and routing uses whichever query comes first.
        /// </summary>
        public WorkSourceTable[] SourceTables => queries.SelectMany(a => a.SourceTables).ToArray();

        /// <summary>
        /// All inner queries run concurrently. The result succeeds if any one succeeds, and keeps
        /// rows only from successful queries. The first failure's message is reported only when
        /// every query failed. With no inner queries, First finds no failed task and throws.
        /// </summary>
        public async Task<ResultMessage<IEnumerable<ISessionStats>>> GetSessionsAsync(DateTime workDate)
        {
            var tasks = queries.Select(a => a.GetSessionsAsync(workDate)).ToList();
            await Task.WhenAll(tasks);

            var success = tasks.Any(a => a.Result.Success);
            var message = success
                          ? ""
                          : tasks.First(a => a.Result.Success == false).Result.Message;

            var results = tasks.Where(t => t.Result.Success == true)
                               .SelectMany(t => t.Result.Result)
                               .ToList();

            return new ResultMessage<IEnumerable<ISessionStats>>(success, message, results);
        }

        /// <summary>
        /// Only the first query claiming the table is asked. A successful but empty result is
        /// turned into a failure carrying the inner message. If no query claims the table, the
        /// result is a "no data found" failure.
        /// </summary>
        public async Task<ResultMessage<IEnumerable<IPerfWorker>>> GetSessionDataAsync(WorkSessionVars sessionVars, bool trimEvents = false)
        {
            await setup();

            ResultMessage<IEnumerable<IPerfWorker>> response = null;
            var q = queries.FirstOrDefault(a => a.SourceTables.Contains(sessionVars.Table));
            
            if (q is not null)
            {
                var msg = await q.GetSessionDataAsync(sessionVars, trimEvents);

                if (msg.SuccessWithValue && msg.Result.Count() > 0)
                    response = msg;
                else
                    response = ResultMessage<IEnumerable<IPerfWorker>>.Fail(msg.Message);
            }

            return response ?? ResultMessage<IEnumerable<IPerfWorker>>.Fail("no data found");
        }

        async Task setup()
        {
            if (activities == null)
                activities = await activityQuery.GetAllAsync();
        }

        /// <summary>
        /// Routed like GetSessionDataAsync. An empty but successful rate list is passed through as
        /// success.
        /// </summary>
        public async Task<ResultMessage<IEnumerable<SessionRate>>> GetRatesAsync(WorkSessionVars sessionVars)
        {
            await setup();

            ResultMessage<IEnumerable<SessionRate>> response = null;
            var q = queries.FirstOrDefault(a => a.SourceTables.Contains(sessionVars.Table));

            if (q is not null)
            {
                var msg = await q.GetRatesAsync(sessionVars);

                if (msg.SuccessWithValue)
                    response = msg;
                else
                    response = ResultMessage<IEnumerable<SessionRate>>.Fail(msg.Message);
            }

            return response ?? ResultMessage<IEnumerable<SessionRate>>.Fail("no data found");
        }
    }
}
