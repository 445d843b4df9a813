/*
 * Represents a financial year that runs from 1 July of startYear to 30 June of the next year. It
 * exposes both inclusive dates and an exclusive To bound for IDateRange, and it converts
 * implicitly to its start year. Values are checked on construction, and stepping with GetNextYear
 * or GetLastYear builds a new instance.
 */
using System;

namespace Yummy.Types
{
    public class YummyFinYear : IDateRange
    {
        private readonly int startYear;

        public YummyFinYear(int startYear)
        {
            if (!IsValid(startYear))
            {
                throw new ArgumentException(message: "Invalid value.", paramName: nameof(startYear));
            }
            this.startYear = startYear;
        }

        public YummyFinYear GetNextYear()
        {
            return new YummyFinYear(startYear + 1);
        }

        public YummyFinYear GetLastYear()
        {
            return new YummyFinYear(startYear - 1);
        }

        /// <summary>
        /// Years below 1700 return false, but 2100 and above throw, so GetNextYear on 2099 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static bool IsValid(int candidate)
        {
            if (candidate < 1700)
            {
                return false;
            }
            if (candidate >= 2100)
            {
                throw new ArgumentOutOfRangeException("is this really the 22nd century? good luck. - Y21C bug");
            }
            return true;
        }

        /// <summary>
        /// Numbers 0–99 become 2000–2099, so "24" gives 2024. Results below 2000, including
        /// 1700–1999 that the constructor would accept, return false.
        /// </summary>
        public static bool TryParse(string candidate, out YummyFinYear year)
        {
            year = null;
            if (!int.TryParse(candidate, out var y))
            {
                return false;
            }
            if (y >= 0 && y < 100) // 2 digit dates, lol
            {
                y += 2000;
            }
            if (y < 2000)
            {
                return false;
            }
            if (y >= 2100)
            {
                throw new ArgumentOutOfRangeException("is this really the 22nd century?");
            }

            year = new YummyFinYear(y);
            return true;
        }


        /// <summary>
        /// start date
        /// </summary>
        public DateTime StartDate => new DateTime(startYear, 7, 1);

        /// <summary>
        /// end date
        /// </summary>
        public DateTime EndDate => new DateTime(startYear + 1, 6, 30);
        public DateTime From => StartDate.Date;

        /// <summary>
        /// Midnight on 1 July of the next year, the exclusive end of the range.
        /// </summary>
        public DateTime To => EndDate.AddDays(1);

        public static implicit operator int(YummyFinYear year) => year.startYear;

        /// <summary>
        /// 2024 prints as "2024/25". The second part is not zero-padded, so 2008 prints as "2008/9"
        /// and 2099 prints as "2099/0".
        /// </summary>
        public override string ToString()
        {
            return $"{startYear}/{(startYear + 1) % 100}";
        }

        public override bool Equals(object obj)
        {
            if (obj is not YummyFinYear other)
            {
                return base.Equals(obj);
            }
            return Equals(startYear, other.startYear);
        }

        public override int GetHashCode()
        {
            return startYear.GetHashCode();
        }

        /// <summary>
        /// January to June belong to the year that started the previous July, so 15 March 2025
        /// gives 2024.
        /// </summary>
        public static YummyFinYear CreateFrom(DateTime day)
        {
            if (day.Month < 7)
            {
                return new YummyFinYear(day.Year - 1);
            }
            else
            {
                return new YummyFinYear(day.Year);
            }
        }
    }
}
