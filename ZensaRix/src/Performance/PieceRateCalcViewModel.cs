/*
 * Shows piece-rate figures for one selected session and the workers paid in it. LoadSession resets
 * state, picks the payable variant name, copies the workers' pay records and runs the
 * HortAward2022 rate calculation twice: once over the records its filter keeps (the Xp figures)
 * and once over all records (the Total figures). The Total and Xp getters read through these two
 * results, so raise must follow every change to them, and Recalculate then derives cost totals
 * from the workers' pay.
 */
using Prism.Mvvm;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Performance;


namespace ZensaRix.Performance
{
    public class PieceRateCalcViewModel : BindableBase, ISessionAction
    {
        /// <summary>
        /// Holds the pay records of the loaded session; Recalculate sums over this list, so it has
        /// to be filled before Recalculate runs.
        /// </summary>
        private ObservableCollection<PerfWorkerPay> PerfWorkers = new ObservableCollection<PerfWorkerPay>();

        public PieceRateCalcViewModel()
        {
            Title = "Rates";
        }
        public PieceRateCalcViewModel(string title)
        {
            Title = title;
        }
        public string Title { get; set; }

        public PieceRateCalculation RateCalculationXp { get; private set; }
        public PieceRateCalculation RateCalculationAll { get; private set; }

        public ISessionStats SelectedSession { get; private set; }

        public decimal? TotalCost { get; private set; }
        public decimal? UnitCost { get; private set; }
        public decimal? TopUp { get; private set; }

        public string PayableVariantName { get; private set; }

        public decimal? TargetHourlyRate { get; private set; }

        /// <summary>
        /// Null until LoadSession has produced RateCalculationAll, and again after Clear.
        /// </summary>
        public int? TotalWorkers { get => RateCalculationAll?.WorkerCount; }

        public decimal? TotalQty { get => RateCalculationAll?.Quantity; }
        public decimal? TotalHours { get => RateCalculationAll?.Hours; }
        public decimal? TotalAvgHours { get => RateCalculationAll?.AvgHours; }
        public decimal? AvgUnitsPerHour { get => RateCalculationAll?.UnitsPerHour; }

       
        public int? XpWorkers { get => RateCalculationXp?.WorkerCount; }

        public decimal? XpQty { get => RateCalculationXp?.Quantity; }
        public decimal? XpHours { get => RateCalculationXp?.Hours; }
        public decimal? XpAvgHours { get => RateCalculationXp?.AvgHours; }
        public decimal? XpUnitsPerHour { get => RateCalculationXp?.UnitsPerHour; }

        /// <summary>
        /// Clear runs first, so the previous session's workers and calculations are gone before the
        /// new one is set; the Recalculate here therefore sees an empty worker list.
        /// </summary>
        private void loadSession(ISessionStats session)
        {
            Clear();
            SelectedSession = session;


            // Only a WorkSessionVM names its payable variant; any other session falls back to
            // "Quantity", and this name is passed to both rate calculations.
            if (SelectedSession is WorkSessionVM vm)
            {
                PayableVariantName = vm.PayableVariantName;
            }
            else
            {
                PayableVariantName = "Quantity";
            }
            raise();
            Recalculate();
        }

        public async Task LoadSession(ISessionStats session, IEnumerable<PerfWorkerPay> perfRecords)
        {
            loadSession(session);

            // get the info required for the worker calculations
            PerfWorkers.Clear();

            // Records are copied so Recalculate can sum pay and top-up; perfRecords is enumerated
            // again below, so it should yield the same items each time.
            foreach (var s in perfRecords)
            {
                PerfWorkers.Add(s);
            }

            var perfCalc = new HortAward2022();
            // The Xp figures use only the records kept by the award's filter, while the All
            // figures use every record, so the two differ whenever the filter drops someone.
            var limited = perfCalc.ApplyFilter(perfRecords.Select(a => a.Perf));
            RateCalculationXp = perfCalc.CalculateRate(limited, PayableVariantName);
            RateCalculationAll = perfCalc.CalculateRate(perfRecords.Select(a => a.Perf), PayableVariantName);

            // Both calculations changed, so every dependent getter is notified before costs are
            // recomputed against the new TotalQty.
            raise();
            Recalculate();
        }

        /// <summary>
        /// Returns to the empty state: the nulls make every Total and Xp getter return null, and
        /// the following Recalculate leaves TotalCost and TopUp at 0 and UnitCost null.
        /// </summary>
        public void Clear()
        {
            SelectedSession = null;
            PerfWorkers.Clear();
            PayableVariantName = "Quantity";
            RateCalculationAll = null;
            RateCalculationXp = null;
            TargetHourlyRate = null;
            raise();
            Recalculate();
        }
        /// <summary>
        /// Notifies for the stored properties and for every getter computed from the two
        /// calculations; a getter left out here would keep showing a stale value.
        /// </summary>
        private void raise()
        {
            RaisePropertyChanged("SelectedSession");
            RaisePropertyChanged("PayableVariantName");
            RaisePropertyChanged("TargetHourlyRate");
            RaisePropertyChanged("RateCalculationXp");
            RaisePropertyChanged("RateCalculationAll");

            RaisePropertyChanged("TotalWorkers");
            RaisePropertyChanged("TotalQty");
            RaisePropertyChanged("TotalHours");
            RaisePropertyChanged("TotalAvgHours");
            RaisePropertyChanged("AvgUnitsPerHour");

            RaisePropertyChanged("XpWorkers");
            RaisePropertyChanged("XpQty");
            RaisePropertyChanged("XpHours");
            RaisePropertyChanged("XpAvgHours");
            RaisePropertyChanged("XpUnitsPerHour");
        }

        public void Recalculate()
        {
            // totals for all workers
            TotalCost = PerfWorkers.Sum(a => a.Pay);
            // Null when TotalQty is 0, which avoids dividing by zero; when TotalQty is null the
            // comparison is false and the lifted division gives null as well. E.g. pay totalling
            // 500 over a quantity of 200 gives 2.5 per unit.
            UnitCost = TotalQty == 0 ? null : TotalCost / TotalQty;
            TopUp = PerfWorkers.Sum(a => a.TopUp);


            RaisePropertyChanged("TotalCost");
            RaisePropertyChanged("UnitCost");
            RaisePropertyChanged("TopUp");
        }
    }
}
