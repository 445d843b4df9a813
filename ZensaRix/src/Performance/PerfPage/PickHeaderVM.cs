/*
 * Recalculate runs the base header stats and then crunch, which hands the picking session and the
 * performance records to a PickSessionCruncher. It turns the session stats that come back into
 * totals for kgs, rubbish, trays and punnets and into costs per kg, tray and punnet. crunch runs
 * fire-and-forget, so several loads can overlap. Each load keeps the record array it started with
 * and drops its result if PerfRecords was replaced while it awaited. Failures, whether returned or
 * thrown, go to PickMessage instead of the stats.
 */
using GalviVan.Agronomy;
using Yummy.App;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.List;
using Yummy.Performance;
using Yummy.Picking;
using Yummy.Picking.Crunch;

namespace ZensaRix.Performance
{
    /// <summary>
    /// Header of the picking page: the general session header plus the picking figures of the
    /// session (kgs picked, rubbish, trays, punnets and the cost per kg, tray and punnet).
    /// </summary>
    public class PickHeaderVM : HeaderStatsViewModel
    {
        readonly PickSessionCruncher cruncher;

        public PickHeaderVM(string title, BlockLocalQuery blockQuery, ICultivarQuery cultivarQuery, IRunnerGrowerQuery growerQuery,
            FarmAppSettings app, IEmployeeClient employeeQuery, IContractorQuery contractorQuery) : base(title)
        {
            // One cruncher is built per header from the org and the lookup clients, and every
            // recalculation reuses it.
            cruncher = new PickSessionCruncher(app.Org, blockQuery, cultivarQuery, growerQuery, employeeQuery, contractorQuery);
        }

        /// <summary>The session as a picking session (the first contractor's of a day session); null for other sessions.</summary>
        public PickSession PickSession => Session as PickSession ?? (Session as WorkSessionVM)?.ContractorSessions.OfType<PickSession>().FirstOrDefault();

        public PickSessionPerfStats PickStats { get; private set; }
        public decimal Kgs { get; private set; }
        public decimal RubbishKgs { get; private set; }
        public decimal Trays { get; private set; }
        public decimal Punnets { get; private set; }
        public decimal? CostPerKg { get; private set; }
        public decimal? CostPerTray { get; private set; }
        public decimal? CostPerPunnet { get; private set; }
        public string PickMessage { get; private set; }

        public override void Recalculate()
        {
            // The base runs first, so crunch reads PerfRecords and Session only after the base
            // recalculation.
            base.Recalculate();
            crunch();
        }

        async void crunch()
        {
            var records = PerfRecords;
            var pick = PickSession;
            // These are reset before loading. With no picking session or an empty record array no
            // load runs, and every figure below falls to zero or null.
            PickStats = null;
            PickMessage = null;
            if (pick != null && records.Length > 0)
            {
                try
                {
                    var res = await cruncher.Load(pick, records);
                    // a newer load owns the header
                    if (records != PerfRecords)
                        return;
                    if (res.Success)
                        PickStats = res.Result.SessionPerfStats;
                    else
                        PickMessage = res.Message;
                }
                catch (Exception ex) { PickMessage = ex.Message; }
            }
            var stats = PickStats;
            // With null stats every total falls to 0 through ??, and that also makes each cost
            // below null.
            Kgs = stats?.KgsPicked.Sum() ?? 0;
            RubbishKgs = stats?.TotalRubbish ?? 0;
            Trays = stats?.Units.Sum(u => u.OuterCount) ?? 0;
            Punnets = stats?.Units.Sum(u => u.InnerCount) ?? 0;
            // A cost is divided only when its count is nonzero, which also means stats is not null
            // here. For example, Cost 120 over 40 kgs gives 3 per kg, and 0 trays gives a null
            // CostPerTray.
            CostPerKg = Kgs == 0 ? null : stats.Cost / Kgs;
            CostPerTray = Trays == 0 ? null : stats.Cost / Trays;
            CostPerPunnet = Punnets == 0 ? null : stats.Cost / Punnets;
            // Notifications go out only after every figure has been set.
            foreach (var name in new[] { nameof(PickStats), nameof(Kgs), nameof(RubbishKgs), nameof(Trays), nameof(Punnets), nameof(CostPerKg), nameof(CostPerTray), nameof(CostPerPunnet), nameof(PickMessage) })
                RaisePropertyChanged(name);
        }
    }
}
