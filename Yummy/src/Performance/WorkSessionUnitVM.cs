/*
 * A view-model wrapper around a WorkSessionUnit that exposes its unit, pay-basis and rate values
 * for binding, mostly read straight through from the wrapped object. Since those pass-through
 * properties can't announce their own changes, every setter or method that changes stats raises
 * change notices for each value it may affect. Rate can be set as a number or as text through
 * RateInput. Only a text edit pushes the view-model onto the RateChanged stream.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Yummy.Types;

namespace Yummy.Performance
{
    public class WorkSessionUnitVM : BindableBase, ISessionStatsUnit
    {
        /// <summary>
        /// Subscribers only see this through AsObservable, so they can listen but cannot push
        /// values themselves.
        /// </summary>
        private readonly Subject<WorkSessionUnitVM> changedSubject = new Subject<WorkSessionUnitVM>();
        public IObservable<WorkSessionUnitVM> RateChanged => changedSubject.AsObservable();

        private readonly WorkSessionUnit stats;
        public WorkSessionUnitVM(WorkSessionUnit stats)
        {
            this.stats = stats;
        }

        public int UnitId => stats.UnitId;
        public string UnitName => stats.UnitName;
        public int PayBy => stats.PayBy;
        public decimal? Rate 
        { 
            get => stats.Rate; 
            set
            {
                // Passes the unwrapped decimal when a value is present, otherwise passes the null
                // through.
                if (value.HasValue)
                {
                    stats.SetRate(value.Value);
                }
                else
                {
                    stats.SetRate(value);
                }
                OnPropertyChanged(nameof(Rate));
                OnPropertyChanged(nameof(RateInput));
            }
        }

        public string RateInput
        {
            get
            {
                if (stats.Rate == null)
                {
                    return "";
                }
                decimal rate = stats.Rate.Value;
                // A rate of 12.5 equals its two-place rounding, so it shows as "12.50". A rate of
                // 12.345 does not equal 12.35, so it goes through DecimalFix.Normalize instead.
                return rate == Math.Round(rate, 2) ? rate.ToString("0.00") : DecimalFix.Normalize(rate).ToString();
            }
            set
            {
                // Text that doesn't parse, including an empty box, clears the rate to null rather
                // than keeping the old value.
                if (decimal.TryParse(value, out decimal newRate))
                {
                    Rate = newRate;
                }
                else
                {
                    Rate = null;
                }
                // Fires after every text edit, even when the rate did not change. Setting Rate
                // directly does not fire this.
                changedSubject.OnNext(this);
            }
        }

        public PayVariantQuantity[] PayVariants => stats.PayVariants;
        public decimal Cost => stats.Cost;

        /// <summary>
        /// Kept on the view-model rather than in stats, and set only through SetBaseRate.
        /// </summary>
        public decimal? BaseRate { get; private set; }
        public decimal PayableQty => stats.PayableQty;
        public string PayableVariantName => stats.PayableVariantName;
        public string PayableVariantNamePlural => List.PunnetType.Pluralise(stats.PayableVariantName);

        public void TogglePayBy(int rounding)
        {
            // PayBy, rate and payable values are all read from stats, so each one is announced
            // again here.
            stats.TogglePayBy(rounding);
            OnPropertyChanged(nameof(PayBy));
            OnPropertyChanged(nameof(Rate));
            OnPropertyChanged(nameof(RateInput));
            OnPropertyChanged(nameof(PayableQty));
            OnPropertyChanged(nameof(PayableVariantName));
            OnPropertyChanged(nameof(PayableVariantNamePlural));
        }

        public void SetPayBy(int payBy, int rounding)
        {
            stats.SetPayBy(payBy, rounding);
            OnPropertyChanged(nameof(PayBy));
            OnPropertyChanged(nameof(Rate));
            OnPropertyChanged(nameof(RateInput));
            OnPropertyChanged(nameof(PayableQty));
            OnPropertyChanged(nameof(PayableVariantName));
            OnPropertyChanged(nameof(PayableVariantNamePlural));
        }

        bool isEditingAvgTrayWeight;
        public bool IsEditingAvgTrayWeight
        {
            get => isEditingAvgTrayWeight;
            set
            {
                isEditingAvgTrayWeight = value;
                OnPropertyChanged(nameof(IsEditingAvgTrayWeight));
            }
        }

        /// <summary>
        /// Starts true for every new unit.
        /// </summary>
        bool isProbablyFullPicking = true;
        public bool IsProbablyFullPicking
        {
            get => isProbablyFullPicking;
            set
            {
                isProbablyFullPicking = value;
                OnPropertyChanged(nameof(IsProbablyFullPicking));
            }
        }

        public void SetBaseRate(decimal? baseRate)
        {
            BaseRate = baseRate;
            OnPropertyChanged(nameof(BaseRate));
        }
    }
}
