/*
 * Immutable weekly rent snapshot as of a date: the amount paid that week, the totals due and paid,
 * and the amount owing, all passed in rather than computed.
 */
using Yummy.Types;

namespace Yummy.Employees
{
    public class WeeklyRentReport : BindableBase
    {
        public DateTime AsOfDate { get; private set; }
        public decimal PaidForWeek { get; private set; }
        public decimal TotalRentDue { get; private set; }
        public decimal TotalRentPaid { get; private set; }
        public decimal Owing { get; private set; }

        /// <summary>
        /// The arguments come in paid-then-due order, unlike the property order, so swapping them
        /// still compiles.
        /// </summary>
        public WeeklyRentReport(DateTime asOfDate, decimal paidForWeek, decimal totalRentPaid,
								decimal totalRentDue, decimal owing)
        {
			AsOfDate = asOfDate;
            PaidForWeek = paidForWeek;
            TotalRentDue = totalRentDue;
            TotalRentPaid = totalRentPaid;
            Owing = owing;
        }
    }
}
