/*
 * Holds a summary of one pay run: payment date, payroll week, payslip and employee counts, and
 * gross wage. The factories build runs with a payslip count of 0, and the pay date is derived from
 * the week.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Types;

namespace Yummy.Payroll
{
	public class PayrunSummary
	{
		public PayrunSummary(DateTime paymentDate, YummyWeek payrollWeek, int payslipCount, int employeeCount, decimal grossWage)
		{
			this.PaymentDate = paymentDate;
			this.PayrollWeek = payrollWeek;
			this.PayslipCount = payslipCount;
			this.EmployeeCount = employeeCount;
			this.GrossWage = grossWage;
		}

		public DateTime PaymentDate { get; private set; }
		public YummyWeek PayrollWeek { get; private set; }
		public int PayslipCount { get; private set; }
		public int EmployeeCount { get; private set; }
		public decimal GrossWage { get; private set; }

		public static PayrunSummary FromPaysPending(YummyWeek week, IEnumerable<EmployeePayPending> epps)
		{
			// The employee count is the number of pending entries, and the gross wage sums
			// ApproxWage with null taken as 0.
			return new PayrunSummary(GetDefaultPayDate(week), week, 0, epps.Count(), epps.Sum(a => a.ApproxWage ?? 0));
		}

		public static PayrunSummary FromPaysPending(YummyWeek week, IEnumerable<EmployeePayPendingLocation> epps)
		{
			return new PayrunSummary(GetDefaultPayDate(week), week, 0, epps.Count(), epps.Sum(a => a.ApproxWage ?? 0));
		}

		public static DateTime GetDefaultPayDate(YummyWeek week)
		{
			// The pay date is two days after the Date of the following week.
			return week.GetNextWeek().Date.AddDays(2);
		}

		public static PayrunSummary CreateEmptyEofyRun(int fyEnding)
		{
			var eofyDate = new DateTime(fyEnding, 6, 30);
			var week = YummyWeek.FromDate(eofyDate);

			// Steps back until the following week's Date falls before 30 June. The run is paid on
			// 30 June itself, with all counts and the wage at zero.
			while (week.GetNextWeek().Date >= eofyDate)
			{
				week = week.GetLastWeek();
			}

			return new PayrunSummary(eofyDate, week, 0, 0, 0);
		}
	}
}
