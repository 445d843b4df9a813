/*
 * Represents a twelve-month season that begins on the first day of startMonth in a given YummyYear
 * and lasts until the same month of the next year. Stepping, FromDate and the date properties all
 * derive from the stored year and month. From is inclusive and To is exclusive at midnight.
 */
using System;

namespace Yummy.Types
{
    public class YummySeason : IDateRange
    {
        private readonly YummyYear year;
        private readonly int startMonth;

        public YummySeason(YummyYear year, int startMonth)
        {
            if (year == null)
            {
                throw new ArgumentNullException(paramName: nameof(year));
            }
            if (!IsValidStartMonth(startMonth))
            {
                throw new ArgumentException(message: "Invalid start month.", paramName: nameof(startMonth));
            }
            this.year = year;
            this.startMonth = startMonth;
        }

        public YummySeason GetNextSeason()
        {
            return new YummySeason(year.GetNextYear(), this.startMonth);
        }

        public YummySeason GetLastSeason()
        {
            return new YummySeason(year.GetLastYear(), this.startMonth);
        }

        /// <summary>
        /// dayOfSeason is a zero-based offset, so 0 returns SeasonStartDate.
        /// </summary>
        public DateTime GetDateFromDayNumber(int dayOfSeason)
        {
            var date = this.SeasonStartDate.AddDays(dayOfSeason);
            return date;
        }

        public static bool IsValidStartMonth(int candidate)
        {
            if(candidate < 1)
            {
                return false;
            }
            if(candidate > 12)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Moves the date back by startMonth−1 months so its year is the season's starting year.
        /// With start month 7, 15 March 2025 becomes 15 September 2024, which gives the season
        /// starting 1 July 2024.
        /// </summary>
        public static YummySeason FromDate(DateTime asOfDate, int seasonStartMonth)
        {
            if(!IsValidStartMonth(seasonStartMonth))
            {
                throw new ArgumentOutOfRangeException("invalid start month");
            }
            var start = asOfDate.AddMonths(-1 * (seasonStartMonth - 1));

            var year = new YummyYear(start.Year);

            return new YummySeason(year, seasonStartMonth);
        }

        /// <summary>
        /// start date, on first day of season
        /// </summary>
        public DateTime SeasonStartDate => new DateTime(this.year, this.startMonth, 1);
        public DateTime StartDate => this.SeasonStartDate;
        /// <summary>
        /// The last day of the season, the day before the next season starts.
        /// </summary>
        public DateTime EndDate => this.GetNextSeason().SeasonStartDate.AddDays(-1);
        /// <summary>
        /// IStartDatable implementation.
        /// </summary>
        public DateTime From => this.SeasonStartDate; // this is why needs to be DateTime with value = midnight (start of day)

        /// <summary>
        /// IEndDatable implementation
        /// </summary>
        public DateTime To => this.GetNextSeason().SeasonStartDate; // because this is midnight


        /// <summary>
        /// A January start prints "2024", and any other start prints "2024/2025".
        /// </summary>
        public override string ToString()
        {
            if (this.startMonth == 1)
            {
                return this.year.ToString();
            }
            var end = (int)this.year + 1;
            return this.year.ToString() + "/" + end.ToString();
        }

        /// <summary>
        /// Uses YummyYear's value equality for the year.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is not YummySeason other)
            {
                return base.Equals(obj);
            }
            return Equals(this.year, other.year)
                && Equals(this.startMonth, other.startMonth);
        }

        /// <summary>
        /// Equal year and month always give the same start date, so the hash agrees with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return this.SeasonStartDate.GetHashCode();
        }
    }
}
