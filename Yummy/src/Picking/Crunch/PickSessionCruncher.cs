/*
 * Turns a picking session's worker pay and performance records into session-wide, per-picker,
 * per-block and per-station statistics. An instance holds the query interfaces and loads five
 * reference lists (blocks, growers, cultivars, employees and contractors) into its fields. Load
 * starts an async run that waits for those lists and passes them to the static LoadSession, which
 * does all the calculation. LoadSession can also be called directly by code that already has the
 * lists. The task from the latest Load call is kept so GetResult can hand it to other callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Agronomy;
using Yummy.Central;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.List;
using Yummy.Types;
using Yummy.Performance;

namespace Yummy.Picking.Crunch
{
    public class PickSessionCruncher
    {
        private readonly IBasicQuery<Block, int> blockQuery;
        private readonly IRunnerGrowerQuery growerQuery;
        private readonly ICultivarQuery cultivarQuery;
        private readonly IEmployeeQuery employeeQuery;
        private readonly IContractorQuery contractorQuery;
        private readonly Organisation org;


        /// <summary>
        /// Task from the most recent Load call, or null if Load has never been called.
        /// </summary>
        private Task<ResultMessage<PickSessionCrunchResult>> resultTask;
        private Task listsTask;
        /// <summary>
        /// Filled by loadLists and stays null until that load completes.
        /// </summary>
        private IEnumerable<Block> blocks;
        private IEnumerable<EmployeeSummary> employees;
        private IEnumerable<Contractor> contractors;
        private IEnumerable<Cultivar> cultivars;
        private IEnumerable<RunnerGrower> growers;

        public PickSessionCruncher(
            Organisation org,
            IBasicQuery<Block, int> blockQuery,
            ICultivarQuery cultivarQuery,
            IRunnerGrowerQuery growerQuery,
            IEmployeeQuery employeeQuery, IContractorQuery contractorQuery)
        {
            this.blockQuery = blockQuery;
            this.cultivarQuery = cultivarQuery;
            this.growerQuery = growerQuery;
            this.org = org;
            this.employeeQuery = employeeQuery;
            this.contractorQuery = contractorQuery;
        }

        public static ResultMessage<PickSessionCrunchResult> LoadSession(
            Organisation org,
            PickSession session,
            IEnumerable<PerfWorkerPay> perfPickerPays,
            IEnumerable<EmployeeSummary> employees,
            IEnumerable<Contractor> contractors,
            IEnumerable<Block> blocks,
            IEnumerable<Cultivar> cultivars,
            IEnumerable<RunnerGrower> growers,
            DateTimeOffset readTime)
        {
                // If there are no pay records, or every record reports zero hours, the sum is 0
                // and the session fails before any stats are built.
                if(perfPickerPays.Sum(a=>a.Perf.HoursWorked)==0) {
                return ResultMessage<PickSessionCrunchResult>.Fail("no hours recorded for this lot");
            }
            

            PickSessionPerfStats sessionPerfStats = PickSessionPerfStats.Create(
                org.Code,
                session, 
                perfPickerPays,
                contractors,
                readTime);
            
            // Pick events from all workers are merged into one list sorted by RecordedAt, and that
            // list is shared by the picker, block and station builders.
            List<PickEventPerformance> pickEvents = perfPickerPays.SelectMany(a => a.GetPickPayEvents()).OrderBy(e => e.RecordedAt).ToList();
                
            IEnumerable<PickerSessionPerfStats> pickerSessionPerfStats =PickerSessionPerfStats.CreateGoodWorkers(
                org,
                session,
                perfPickerPays,
                pickEvents,
                employees,
                contractors,
                readTime);
            

            IEnumerable<BlockSessionPerfStats> blockStats =BlockSessionPerfStats.CreateFrom(
                org.Code,
                session, 
                pickEvents,
                blocks,
                cultivars,
                growers,
                readTime);
            

            IEnumerable<StationSessionPerfStats> stationStats = StationSessionPerfStats.CreateFrom(
                org.Code,
                session, 
                pickEvents,
                readTime);
            
            // Bundles the four independently built stats sets into a single result.
            PickSessionCrunchResult sessionResult = new()
                                                    {
                                                        SessionPerfStats = sessionPerfStats,
                                                        PickerSessionPerfStats = pickerSessionPerfStats,
                                                        BlockSessionPerfStats = blockStats,
                                                        StationPerfStats = stationStats
                                                    };

            return ResultMessage.Succeed(sessionResult, "");
        }

        public Task<ResultMessage<PickSessionCrunchResult>> Load(PickSession session,IEnumerable<PerfWorkerPay> perfWorkers)
        {
            resultTask = null;
            // A second Load call replaces this task even while the first is still running, so
            // GetResult always returns the newest run.
            resultTask= beginLoad(session, perfWorkers);
            return resultTask;
        }

        private async Task<ResultMessage<PickSessionCrunchResult>> beginLoad(PickSession session,IEnumerable<PerfWorkerPay> perfWorkers)
        {
            // The time is taken before the lists load, so it marks when the request started rather
            // than when the lists arrived. The same value is passed to every stats builder.
            DateTimeOffset readTime = DateTimeOffset.UtcNow;

            // Lists load once per instance. Load calls made before the first finishes await that
            // same load, a failed load is tried again, and later sessions reuse the lists without
            // refreshing.
            if (listsTask is null or { IsFaulted: true }) listsTask = loadLists();
            await listsTask;
            
            // Uses the lists cached on this instance, so the static calculation sees the same
            // reference data for every session.
            return LoadSession(org, session, perfWorkers, this.employees, this.contractors, this.blocks, this.cultivars, this.growers, readTime);
        }

        /// <summary>
        /// Returns null until Load has been called at least once.
        /// </summary>
        public Task<ResultMessage<PickSessionCrunchResult>> GetResult()
        {
            return resultTask;
        }

        private async Task loadLists()
        {
            // All five queries are started before any is awaited, so they run at the same time.
            // The awaits below then collect the results in a fixed order.
            var  blocksTask =  blockQuery.GetAllAsync();
            var growersTask= growerQuery.GetAllAsync();
            var cultivarsTask =  cultivarQuery.GetAllAsync();
            var employeesTask =  employeeQuery.GetAllAsync();
            var contractorsTask=  contractorQuery.GetAllAsync();

            
            // If one query throws, its await rethrows, and the fields assigned after it keep their
            // earlier values. listsTask then faults, so the next beginLoad starts a new load.
            blocks = await blocksTask;
            growers = await growersTask;
            cultivars = await cultivarsTask;
            employees = await employeesTask;
            contractors = await contractorsTask;
        }
    }

    public class PickSessionCrunchResult
    {
        public PickSessionPerfStats SessionPerfStats { get; set; }
        public IEnumerable<PickerSessionPerfStats> PickerSessionPerfStats { get; set; }
        public IEnumerable<BlockSessionPerfStats> BlockSessionPerfStats { get; set; }
        public IEnumerable<StationSessionPerfStats> StationPerfStats { get; set; }
    }
}
