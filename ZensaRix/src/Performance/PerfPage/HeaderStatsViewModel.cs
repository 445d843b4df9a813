using System.Collections.Generic;
using System.Linq;
using Yummy.Performance;

namespace ZensaRix.Performance
{
    /// <summary>
    /// Header of a performance page: the session's facts and, from its workers' pay records,
    /// the totals (workers, hours, units, pay, pay per hour and unit cost) and the hours' cost at
    /// the reference rate.
    /// </summary>
    public class HeaderStatsViewModel : BindableBase, IPerfSessionHeader
    {
        private PerfWorkerPay[] perfRecords = new PerfWorkerPay[0];
        private decimal referenceRate;

        public HeaderStatsViewModel(string title) => Title = title;

        public string Title { get; }
        public ISessionStats Session { get; private set; }
        public int WorkerCount { get; private set; }
        public double TotalHours { get; private set; }
        public decimal TotalQty { get; private set; }
        public decimal TotalPay { get; private set; }
        public decimal? PayPerHour { get; private set; }
        public decimal? UnitCost { get; private set; }
        /// <summary>The session's hours paid at the reference (casual) rate.</summary>
        public decimal CostAtHourly { get; private set; }

        public void LoadSession(ISessionStats session)
        {
            Session = session;
            RaisePropertyChanged(nameof(Session));
        }

        public void LoadPerformance(IEnumerable<PerfWorkerPay> perfRecords, decimal referenceRate)
        {
            this.perfRecords = perfRecords.ToArray();
            this.referenceRate = referenceRate;
            Recalculate();
        }

        protected PerfWorkerPay[] PerfRecords => perfRecords;

        public virtual void Recalculate()
        {
            WorkerCount = perfRecords.Length;
            TotalHours = perfRecords.Sum(p => p.Perf.HoursWorked);
            TotalQty = perfRecords.Sum(p => p.Perf.PayableQty);
            TotalPay = perfRecords.Sum(p => p.Pay);
            PayPerHour = TotalHours > 0 ? TotalPay / (decimal)TotalHours : null;
            UnitCost = TotalQty > 0 ? TotalPay / TotalQty : null;
            CostAtHourly = Yummy.Financial.DailyPickingPay.CalculateHourlyCost(TotalHours, referenceRate);
            foreach (var name in new[] { nameof(WorkerCount), nameof(TotalHours), nameof(TotalQty), nameof(TotalPay), nameof(PayPerHour), nameof(UnitCost), nameof(CostAtHourly) })
                RaisePropertyChanged(name);
        }

        public void Clear()
        {
            Session = null;
            RaisePropertyChanged(nameof(Session));
            LoadPerformance(new PerfWorkerPay[0], 0);
        }
    }

    /// <summary>The header without pay figures, for pages that show no pay.</summary>
    public class HeaderBasicViewModel : HeaderStatsViewModel
    {
        public HeaderBasicViewModel(string title) : base(title) { }
    }

    /// <summary>Ranks packers by productivity, as the plain ranking does.</summary>
    public class PackRankViewModel : RankingViewModel { }
}
