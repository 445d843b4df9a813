using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Prism.Commands;
using Yummy.Types;

namespace ZensaRix.CommonViews
{
    /// <summary>
    /// Period picker shared by the report pages: holds a from and a to date (both inclusive) and
    /// tells its owner, through PeriodChanged, each time the user steps it or picks a span.
    /// </summary>
    public class PeriodViewModel : BindableBase
    {
        private readonly Subject<(DateTime from, DateTime to)> periodChanged = new Subject<(DateTime from, DateTime to)>();

        public PeriodViewModel()
        {
            fromDate = DateTime.Today;
            toDate = DateTime.Today;
            PreviousCommand = new DelegateCommand(() => step(-1), () => !IsWorking);
            NextCommand = new DelegateCommand(() => step(1), () => !IsWorking);
            SpanCommand = new DelegateCommand<string>(setSpan, _ => !IsWorking);
        }

        /// <summary>
        /// The period as (from, to). With Add24HoursToEndTime the end is the day after ToDate, so
        /// it can be used as an exclusive end time.
        /// </summary>
        public IObservable<(DateTime from, DateTime to)> PeriodChanged => periodChanged.AsObservable();

        public DelegateCommand PreviousCommand { get; }
        public DelegateCommand NextCommand { get; }
        /// <summary>"day", "week", "month" or "quarter": that span around FromDate.</summary>
        public DelegateCommand<string> SpanCommand { get; }

        private DateTime fromDate;
        public DateTime FromDate { get => fromDate; private set { fromDate = value; RaisePropertyChanged("FromDate"); } }

        private DateTime toDate;
        public DateTime ToDate { get => toDate; private set { toDate = value; RaisePropertyChanged("ToDate"); } }

        public IDateRange DateRange => new YummyDateRange(FromDate, ToDate);

        public bool Add24HoursToEndTime { get; set; } = true;

        private bool isWorking;
        public bool IsWorking
        {
            get => isWorking;
            set {
                isWorking = value;
                RaisePropertyChanged("IsWorking");
                PreviousCommand.RaiseCanExecuteChanged();
                NextCommand.RaiseCanExecuteChanged();
                SpanCommand.RaiseCanExecuteChanged();
            }
        }

        private bool showDay = true, showWeek = true, showMonth, showQuarter;
        public bool ShowDay { get => showDay; set { showDay = value; RaisePropertyChanged("ShowDay"); } }
        public bool ShowWeek { get => showWeek; set { showWeek = value; RaisePropertyChanged("ShowWeek"); } }
        public bool ShowMonth { get => showMonth; set { showMonth = value; RaisePropertyChanged("ShowMonth"); } }
        public bool ShowQuarter { get => showQuarter; set { showQuarter = value; RaisePropertyChanged("ShowQuarter"); } }

        /// <summary>
        /// Sets the period without raising PeriodChanged: the owners call their own handler after
        /// it when they want the period loaded.
        /// </summary>
        public void SetPeriod(DateTime from, DateTime to)
        {
            FromDate = from.Date;
            ToDate = to.Date;
        }

        private void changePeriod(DateTime from, DateTime to)
        {
            SetPeriod(from, to);
            periodChanged.OnNext((FromDate, Add24HoursToEndTime ? ToDate.AddDays(1) : ToDate));
        }

        private void setSpan(string span)
        {
            var month = new DateTime(FromDate.Year, FromDate.Month, 1);
            var quarter = month.AddMonths(-((FromDate.Month - 1) % 3));
            var monday = YummyWeek.GetMondayBack(FromDate);
            switch (span)
            {
                case "day": changePeriod(FromDate, FromDate); break;
                case "week": changePeriod(monday, monday.AddDays(6)); break;
                case "month": changePeriod(month, month.AddMonths(1).AddDays(-1)); break;
                case "quarter": changePeriod(quarter, quarter.AddMonths(3).AddDays(-1)); break;
            }
        }

        /// <summary>
        /// Moves the period by its own length: whole months (a month or a quarter) step by months,
        /// anything else by days.
        /// </summary>
        private void step(int direction)
        {
            if (FromDate.Day == 1 && ToDate.AddDays(1).Day == 1)
            {
                int months = (ToDate.Year - FromDate.Year) * 12 + ToDate.Month - FromDate.Month + 1;
                var from = FromDate.AddMonths(direction * months);
                changePeriod(from, from.AddMonths(months).AddDays(-1));
            }
            else
            {
                int days = (ToDate - FromDate).Days + 1;
                changePeriod(FromDate.AddDays(direction * days), ToDate.AddDays(direction * days));
            }
        }
    }
}
