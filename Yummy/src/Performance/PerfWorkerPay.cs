/*
 * Wraps one IPerfWorker with a pay calculator to expose bindable pay figures and four productivity
 * bands. Pay, pay per hour and top-up go through the calculator on every read. The band flags are
 * stored and refreshed only by SetPayScore. Rate changes, time changes and timesheet events go to
 * the wrapped worker first, then either rescore or raise change notifications so bound views
 * reread the values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Types;
using Yummy.Work;

namespace Yummy.Performance
{
    public class PerfWorkerPay : BindableBase
    {
        protected readonly IPerfWorker perf;
        protected readonly IPayCalculator calculator;

        public PerfWorkerPay(IPerfWorker perf, IPayCalculator calculator)
        {
            this.perf = perf;
            this.calculator = calculator;
        }

        public IPerfWorker Perf => this.perf;

        public bool AboveCompetent { get; private set; }
        public bool AboveHourly { get; private set; }
        public bool AboveBad { get; private set; }
        public bool BelowBad { get; private set; }

        public bool IsActive => this.perf.IsActive;

        public decimal Pay => this.calculator.CalculatePay(perf);

        public decimal? PayPerHour => perf.HoursWorked != 0 ? Pay / (decimal)perf.HoursWorked : 0;

        /// <summary>
        /// Zero when any time record is hourly. Otherwise it is what the calculator pays above
        /// piece pay, e.g. pay 160 with piece pay 140 gives 20.
        /// </summary>
        public decimal TopUp => perf.IsPaidHourly ? 0 : Pay - perf.PayIfPieceRate;

        public decimal? ProductivityScore
        {
            get
            {
                if (perf.UnitsPerHour > 0 && perf.PayIfHourly != 0)
                {
                    return perf.PayIfPieceRate / perf.PayIfHourly;
                }

                return null;
            }
        }

        public void SetPayRate(System.Collections.Generic.IEnumerable<UnitRate> rates, decimal referenceRate)
        {
            if (rates == null) { return; }
            if (referenceRate == 0) { return; }

            // Scales each reference rate to this worker's hourly rate: a worker on 25 against a
            // reference of 20 gives a factor of 1.25, so a rate of 0.333 becomes 0.41625,
            // truncated toward zero to 0.416. A null rate value stays null, and rates with no unit
            // of the same lower-cased name are ignored. A null list or a zero reference returns
            // before any rescoring.
            var factor = this.perf.PayRateHourly / referenceRate;

            foreach (var rate in rates)
            {
                var workUnit = this.perf.WorkUnits.FirstOrDefault(a => a.UnitName.ToLower() == rate.UnitName.ToLower());
                if (workUnit != null)
                {
                    var r = rate.Rate == null ? null : (decimal?)Math.Round(rate.Rate.Value * factor, 3, MidpointRounding.ToZero);
                    workUnit.SetRate(r, rate.PayBy);
                }
            }

            this.SetPayScore();
        }

        public void SetPayRates(System.Collections.Generic.IEnumerable<UnitOutputTarget> outputRates, decimal referenceRate)
        {
            // The calculator turns output targets into unit rates, which are then scaled as in
            // SetPayRate.
            var rates = this.calculator.TransformOutputsToRates(this, outputRates);
            this.SetPayRate(rates, referenceRate);
        }

        private void SetPayScore()
        {
            // Bands are 1.5 and up, 1 to under 1.5, 0.85 to under 1, and below 0.85, so a score of
            // 1.2 sets only AboveHourly. A null score makes every lifted comparison false, which
            // clears all four flags.
            this.AboveCompetent = this.ProductivityScore >= 1.5M;
            this.AboveHourly = this.ProductivityScore >= 1 && this.ProductivityScore < 1.5M;
            this.AboveBad = this.ProductivityScore >= 0.85M && this.ProductivityScore < 1;
            this.BelowBad = this.ProductivityScore < 0.85M;
            raise();
        }

        public void SetTimes(IEnumerable<WorkerTime> times)
        {
            this.Perf.SetTimes(times);
            this.SetPayScore();
        }

        public IEnumerable<Yummy.Picking.PickEventPerformance> GetPickPayEvents()
        {
            var r = new List<Yummy.Picking.PickEventPerformance>();

            var sess = this.Perf.GetSession();

            // Only a PerfPicker supplies performance events, and any other worker yields an empty
            // list.
            var ppick = this.Perf as Yummy.Picking.PerfPicker;
            if (ppick != null)
            {
                var evs = ppick.GetPerformanceEvents();
                r.AddRange(evs);
                for (var i = 0; i < r.Count; i++)
                {
                    this.calculator.SetEventCosts(r, this);
                }
            }

            return r;
        }

        /// <summary>
        /// Events that move clock-on, clock-off or lunch rescore the bands. The piecework flag and
        /// activation events only notify bound views.
        /// </summary>
        public void Apply(TimesheetPieceworkFlagFlippedEvent e)
        {
            this.Perf.Apply(e);
            this.raise();
        }
        public void Apply(SnappedOnEvent e)
        {
            this.Perf.Apply(e);
            this.SetPayScore();
        }
        public void Apply(SnappedOffEvent e)
        {
            this.Perf.Apply(e);
            this.SetPayScore();
        }
        public void Apply(LunchSetEvent e)
        {
            this.Perf.Apply(e);
            this.SetPayScore();
        }
        public void Apply(Employees.EmployeeActivatedEvent e)
        {
            this.Perf.Apply(e);
            this.raise();
        }
        public void Apply(Employees.EmployeeDeactivatedEvent e)
        {
            this.Perf.Apply(e);
            this.raise();
        }

        /// <summary>
        /// Notifies every exposed value. The names must match the property names exactly, or
        /// bindings will not refresh.
        /// </summary>
        private void raise()
        {
            this.OnPropertyChanged("Perf");
            this.OnPropertyChanged("Pay");
            this.OnPropertyChanged("PayPerHour");
            this.OnPropertyChanged("TopUp");
            this.OnPropertyChanged("ProductivityScore");

            this.OnPropertyChanged("AboveCompetent");
            this.OnPropertyChanged("AboveHourly");
            this.OnPropertyChanged("AboveBad");
            this.OnPropertyChanged("BelowBad");
            this.OnPropertyChanged("IsActive");
        }
    }
}
