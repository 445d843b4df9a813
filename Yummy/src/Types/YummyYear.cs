/*
 * Represents a calendar year as a single int that spans 1 January to 31 December, with an
 * exclusive To of 1 January of the next year. protobuf-net serializes the private field and skips
 * the constructor on deserialization, so IsValid is not applied to deserialized values.
 * YummySeason relies on the implicit int conversion and on GetNextYear and GetLastYear.
 */
using ProtoBuf;
using System;

namespace Yummy.Types
{
    [ProtoContract(ImplicitFields = ImplicitFields.AllFields, SkipConstructor = true)]
    public class YummyYear : IDateRange
    {
        private readonly int value;

        public YummyYear(int value)
        {
            if (!IsValid(value))
            {
                throw new ArgumentException(message: "Invalid value.", paramName: nameof(value));
            }
            this.value = value;
        }

        public YummyYear GetNextYear()
        {
            return new YummyYear(this.value + 1);
        }

        public YummyYear GetLastYear()
        {
            return new YummyYear(this.value - 1);
        }

        /// <summary>
        /// Below 1700 returns false, and 2100 or above throws, so the constructor and GetNextYear
        /// on 2099 throw ArgumentOutOfRangeException.
        /// </summary>
        public static bool IsValid(int candidate)
        {
            if (candidate < 1700)
            {
                return false;
            }
            if (candidate >= 2100)
            {
                throw new ArgumentOutOfRangeException("is this really the 22nd century?");
            }
            return true;
        }

        /// <summary>
        /// Numbers 0–99 map to 2000–2099, so "7" gives 2007. Anything else below 2000 returns
        /// false, even though the constructor accepts 1700–1999.
        /// </summary>
        public static bool TryParse(string candidate, out YummyYear year)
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

            year = new YummyYear(y);
            return true;
        }


        /// <summary>
        /// The variable quarter holds the month's offset within its quarter. For a May date it is
        /// (5−1)%3 = 1, so the first month is 4 and the range is 1 April to 30 June. Both ends are
        /// dates at midnight, and the end is inclusive.
        /// </summary>
        public static (DateTime Start, DateTime End) GetQuarter(DateTime date)
        {
            int quarter = (date.Month - 1) % 3;
            var firstmonth = date.Month - quarter;
            var first = new DateTime(date.Year, firstmonth, 1);
            var last = first.AddMonths(3).AddDays(-1);

            return (first, last);
        }

        /// <summary>
        /// First day of the year.
        /// </summary>
        public DateTime StartDate => new DateTime(this.value, 1, 1);

        /// <summary>
        /// Last day of the year. (Decemeber 31, NOT the first day of next year!)
        /// </summary>
        public DateTime EndDate => new DateTime(this.value, 12, 31);

        /// <summary>
        /// IStartDatable implementation. Actual first day.
        /// </summary>
        public DateTime From => this.StartDate.Date;

        /// <summary>
        /// IEndDatable implementation. Actual first day of NEXT year, which is EndDate.AddDays(1).
        /// </summary>
        public DateTime To => this.EndDate.AddDays(1);

        /// <summary>
        /// YummySeason uses this conversion to build its DateTime values.
        /// </summary>
        public static implicit operator int(YummyYear year) => year.value;

        public override string ToString()
        {
            return this.value.ToString();
        }


        /// <summary>
        /// Non-YummyYear arguments fall back to reference equality, and YummyYear values are equal
        /// when their years match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is not YummyYear other)
            {
                return base.Equals(obj);
            }
            return Equals(this.value, other.value);
        }

        public override int GetHashCode()
        {
            return this.value.GetHashCode();
        }
    }
}
