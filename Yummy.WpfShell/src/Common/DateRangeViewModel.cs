/*
 * Holds a week, month or year date range for binding. StartDate is the first day of the period and
 * EndDate is the first day of the period after it. The constructor starts on the current period
 * for the given mode, and the Next and Previous commands move by one period through ExecuteNext
 * and ExecutePrevious, which switch on mode. ChangeModeCommand parses a mode name and resets the
 * range. It picks the last finished period or the current one, depending on which kind of Set call
 * ran most recently, as tracked in currentMeansFinished.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;

namespace Yummy.WpfShell.Common
{
    public class DateRangeViewModel: BindableBase
    {
        public DateRangeViewModel( DateRangeMode dateRangeMode, DayOfWeek startOfWeek = DayOfWeek.Monday)
        {
            this.mode = dateRangeMode;
            // This must be set before the switch below, because the week setters step back to this
            // day.
            this.startOfWeek = startOfWeek;

            this.PreviousCommand = new DelegateCommand(ExecutePrevious);
            this.NextCommand = new DelegateCommand(ExecuteNext);
            this.ChangeModeCommand = new DelegateCommand<String>(ExecuteChangeMode);

            // Every instance begins on the current week, month or year, following the mode passed.
            switch (this.mode)
            {
                case DateRangeMode.Month:
                    SetToCurrentMonth();
                    break;
                case DateRangeMode.Year:
                    SetToCurrentYear();
                    break;
                default:
                    SetToCurrentWeek();
                    break;
            }
        }

        public DateRangeMode Mode
        {
            get { return mode; }
            private set
            {
                mode = value;
                RaisePropertyChanged("Mode");
            }
        }

        public DateTime StartDate
        {
            get { return startDate; }
            set
            {
                if (startDate != value)
                {
                    startDate = value;
                    RaisePropertyChanged("StartDate");
                }
            }
        }

        public DateTime EndDate
        {
            get { return endDate; }
            set
            {
                if (endDate != value)
                {
                    endDate = value;
                    RaisePropertyChanged("EndDate");
                }
            }
        }

        /// <summary>
        /// Steps back from today to the most recent start-of-week day (today itself if it matches),
        /// then covers the seven days before it. For example, on a Wednesday with a Monday start,
        /// StartDate is the Monday nine days back and EndDate is the Monday two days back.
        /// </summary>
        public void SetToLastWeek()
        {
            this.currentMeansFinished = true;
            DateTime d = DateTime.Today;
            while (d.DayOfWeek != startOfWeek)
                d = d.AddDays(-1);
            this.StartDate = d.AddDays(-7);
            this.EndDate = d;
        }

        public void SetToCurrentWeek()
        {
            this.currentMeansFinished = false;
            DateTime d = DateTime.Today;
            while (d.DayOfWeek != startOfWeek)
                d = d.AddDays(-1);
            // On a Wednesday with a Monday start, the loop steps back two days, so StartDate is
            // that Monday and EndDate is the next Monday.
            this.StartDate = d;
            this.EndDate = d.AddDays(7);
        }

        public void NextWeek()
        {
            // EndDate is computed after StartDate is assigned, so it reads the already shifted
            // startDate and stays seven days ahead. Reversing the two lines would make EndDate
            // equal to the new StartDate.
            this.StartDate = this.startDate.AddDays(7);
            this.EndDate = this.startDate.AddDays(7);
        }
        public void PreviousWeek()
        {
            this.StartDate = this.startDate.AddDays(-7);
            // This relies on the same order: EndDate is seven days after the start that was just
            // moved back.
            this.EndDate = this.startDate.AddDays(7);
        }

        public void SetToLastMonth()
        {
            this.currentMeansFinished = true;
            DateTime d = DateTime.Today;
            // AddDays(1 - Day) moves to the first of this month; for example, day 17 adds -16.
            // AddMonths(-1) then gives the first of the previous month, and EndDate becomes the
            // first of this month.
            d = d.AddDays(1 - d.Day).AddMonths(-1);
            this.StartDate = d;
            this.EndDate = d.AddMonths(1);
        }

        public void SetToCurrentMonth()
        {
            this.currentMeansFinished = false;
            DateTime d = DateTime.Today;
            // This is the same first-of-month step, so EndDate becomes the first of the next
            // month.
            d = d.AddDays(1 - d.Day);
            this.StartDate = d;
            this.EndDate = d.AddMonths(1);
        }

        public void NextMonth()
        {
            this.StartDate = this.startDate.AddMonths(1);
            // This reads the shifted startDate, so EndDate stays one month after it. Starting from
            // day 1, AddMonths keeps day 1.
            this.EndDate = this.startDate.AddMonths(1);
        }
        public void PreviousMonth()
        {
            this.StartDate = this.startDate.AddMonths(-1);
            this.EndDate = this.startDate.AddMonths(1);
        }

        public void SetToLastYear(int startMonth = 1 )
        {
            // startMonth is the month a year begins on. Values outside 1 to 12 throw before any
            // state changes.
            if (startMonth < 1 || startMonth > 12)
                throw new ArgumentOutOfRangeException("startMonth");

            this.currentMeansFinished = true;

            // Stepping back startMonth - 1 months picks the year that the current span began in.
            // With startMonth 4, a moment in February lands in the prior November and so in the
            // previous year, while a moment in May stays in the same year. The new DateTime drops
            // the time of day.
            DateTime d = DateTime.Now.AddMonths(1-startMonth);
            d = new DateTime(d.Year, startMonth,1);

            // This is one year before the span holding today, so EndDate is the start of the
            // current span.
            this.StartDate = d.AddYears(-1);
            this.EndDate = this.StartDate.AddYears(1);
        }
        public void SetToCurrentYear(int startMonth = 1)
        {
            if (startMonth < 1 || startMonth > 12)
                throw new ArgumentOutOfRangeException("startMonth");

            this.currentMeansFinished = false;

            // This makes the same year choice as SetToLastYear, without the extra step back.
            DateTime d = DateTime.Now.AddMonths(1 - startMonth);

            this.StartDate = new DateTime(d.Year, startMonth, 1);
            this.EndDate = this.StartDate.AddYears(1);
        }
        public void NextYear()
        {
            // EndDate reads StartDate after it has moved, so it is one year later.
            this.StartDate = this.startDate.AddYears(1);
            this.EndDate = this.StartDate.AddYears(1);
        }
        public void PreviousYear()
        {
            this.StartDate = this.startDate.AddYears(-1);
            this.EndDate = this.StartDate.AddYears(1);
        }


        public DelegateCommand NextCommand { get; private set; }

        public DelegateCommand PreviousCommand { get; private set; }
        public DelegateCommand<String> ChangeModeCommand { get; private set; }


        private void ExecuteNext()
        {
            // Only the three defined modes are handled; any other value does nothing.
            switch( this.mode)
            {
                case DateRangeMode.Month:
                    NextMonth();
                    break;
                case DateRangeMode.Week:
                    NextWeek();
                    break;
                case DateRangeMode.Year:
                    NextYear();
                    break;
            }
        }

        private void ExecutePrevious()
        {
            switch( this.mode)
            {
                case DateRangeMode.Month:
                    PreviousMonth();
                    break;
                case DateRangeMode.Week:
                    PreviousWeek();
                    break;
                case DateRangeMode.Year:
                    PreviousYear();
                    break;

            }
        }

        private void ExecuteChangeMode( string newmode)
        {
            // Enum.TryParse writes straight into the mode field, so the Mode change is raised by
            // hand below rather than through its setter. This overload is case-sensitive, so
            // "week" fails and throws.
            if (!Enum.TryParse(newmode, out this.mode))
                throw new ArgumentOutOfRangeException("newmode", "unknown DateRangeMode. Expecting: [Week,Month,Year]");

            RaisePropertyChanged("Mode");
            switch(this.mode)
            {
                case DateRangeMode.Week:
                    // currentMeansFinished carries over the last Set choice. For example, after
                    // SetToLastMonth, switching to Week shows the last full week.
                    if (this.currentMeansFinished)
                        this.SetToLastWeek();
                    else
                        this.SetToCurrentWeek();
                    break;
                case DateRangeMode.Month:
                    if (this.currentMeansFinished)
                        this.SetToLastMonth();
                    else
                        this.SetToCurrentMonth();
                    break;
                case DateRangeMode.Year:
                    // Year uses the default startMonth of 1, so a different start month passed
                    // earlier is not kept.
                    if (this.currentMeansFinished)
                        this.SetToLastYear();
                    else
                        this.SetToCurrentYear();
                    break;
            }
        }

        private DateTime startDate;
        private DateRangeMode mode;
        /// <summary>
        /// This is true after a SetToLast call and false after a SetToCurrent call. Next and
        /// Previous leave it alone.
        /// </summary>
        private bool currentMeansFinished;

        private DateTime endDate;
        /// <summary>
        /// The constructor argument replaces this initial value.
        /// </summary>
        private DayOfWeek startOfWeek = DayOfWeek.Monday;
        /// <summary>
        /// ExecuteChangeMode parses these by name, so the member names are also the accepted
        /// command parameters.
        /// </summary>
        public enum DateRangeMode
        {
            Week,
            Month,
            Year
        }
    }

}
