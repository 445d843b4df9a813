/*
 * Builds business payroll reports per contractor and week from payslips, pay items or precomputed
 * cost rows, and splits each report's ex-GST cost across its cost centres. Each BuildReports
 * overload finds the contractor for a group or row and hands it to the in-house, recruiter or
 * contractor-business report factory. GenerateReports walks the covered weeks in order and feeds
 * each week's cost rows to BuildReports, using GST and super rates from organisation config. It
 * reloads those rates when the weeks cross from June into July.
 */
using Yummy.Central;
using Yummy.Contractors;
using Yummy.Financial;
using Yummy.Types;

namespace Yummy.Payroll;

public interface IBusinessPayrollReport
{
	DateTime PeriodStart { get; }
	DateTime PeriodEnd { get; }
	int ContractorId { get; }
	string BusinessName { get; }
	string BusinessABN { get; }
	decimal GrossWage { get; }
	decimal CostExGst { get; }
	CostCentres CostCentres { get; }

	/// <summary>
	/// Keeps only cost-centre rows whose CostTypeId is at or below PayslipItemTypes.MaxGross.
	/// </summary>
	IEnumerable<CostCentreCost> GetGrossCostBreakdown()
	{
		return CostCentres.Costs.Where(a => a.CostTypeId <= (int)PayslipItemTypes.MaxGross);
	}

	/// <summary>
	/// Shares CostExGst across the gross rows in proportion to each row's cost: rows of 300 and 100
	/// with CostExGst 800 give 600 and 200. A null LocationId becomes 0, and the result is
	/// evaluated lazily.
	/// </summary>
	IEnumerable<BasicCost> GetFullCostBreakdown()
	{
		var grossCosts = CostCentres.Costs.Where(a => a.CostTypeId <= (int)PayslipItemTypes.MaxGross);
		var grossTotal = grossCosts.Sum(a => a.Cost);
		var total = CostExGst;
		// A zero gross total would make the proportion divide by zero, so no breakdown is
		// returned.
		if (grossTotal == 0.0M)
		{
			return [];
		}

		var gcs = grossCosts.Select(gc => new BasicCost(gc.CostTypeName, gc.CostTypeId, gc.LocationId ?? 0,
			gc.DivisionCode, total * gc.Cost / grossTotal));
		return gcs;
	}

	/// <summary>
	/// Groups payslips by contractor and by the week holding PayPeriodStart, ordered by contractor
	/// id and then by week start, and builds one report per group.
	/// </summary>
	static IEnumerable<IBusinessPayrollReport> BuildReports(Contractor[] contractors,
		IEnumerable<PayslipDisplayViewModel> payslips, decimal gstRate, decimal superRate)
	{
		var results = new List<IBusinessPayrollReport>();
		foreach (var r in payslips.GroupBy(p => new { p.ContractorId, Week = YummyWeek.FromDate(p.PayPeriodStart) })
			         .OrderBy(a => a.Key.ContractorId).ThenBy(r => r.Key.Week.StartDate).Select(r => new { r.Key.Week, r.Key.ContractorId, Slips = r }))
		{
			// Single throws if the contractor is missing from the array or is listed twice.
			var c = contractors.Single(a => a.Id == r.ContractorId);
			// Internal contractors get an in-house report, which takes no GST rate.
			IBusinessPayrollReport irc = c.IsInternal
				? InHousePayrollReport.FromPayslips(r.Week, r.Slips, c, superRate)
				: ContractorBusinessPayrollReport.FromPayslips(r.Week, r.Slips, c, gstRate, superRate);
			results.Add(irc);
		}

		return results;
	}

	static IEnumerable<IBusinessPayrollReport> BuildReports(Contractor[] contractors,
		IEnumerable<PayItemFlat> payitems, decimal gstRate, decimal superRate)
	{
		// Checked before grouping, so WorkDate.Value below cannot throw partway through.
		if (payitems.Any(a => a.WorkDate == null))
		{
			throw new Exception("Got a pay item with no work date. Can't happen.");
		}

		var results = new List<IBusinessPayrollReport>();
		// Same grouping as the payslip overload, but keyed on the week of each item's WorkDate.
		foreach (var r in payitems.GroupBy(p => new { p.ContractorId, Week = YummyWeek.FromDate(p.WorkDate.Value) })
			         .OrderBy(a => a.Key.ContractorId).ThenBy(r => r.Key.Week.StartDate).Select(r => new { r.Key.Week, r.Key.ContractorId, Items = r }))
		{
			var c = contractors.Single(a => a.Id == r.ContractorId);
			IBusinessPayrollReport irc = c.IsInternal
				? InHousePayrollReport.FromPayItems(r.Week, r.Items, c, superRate)
				: ContractorBusinessPayrollReport.FromPayItems(r.Week, r.Items, c, gstRate, superRate);

			results.Add(irc);
		}

		return results;
	}

	static IEnumerable<IBusinessPayrollReport> BuildReports(Contractor[] contractors,
		IEnumerable<PayrollCosts> payrollCosts, decimal gstRate, decimal superRate)
	{
		var results = new List<IBusinessPayrollReport>();
		// Cost rows are already per entity, so each row becomes one report with no grouping.
		foreach (var r in payrollCosts)
		{
			var c = contractors.Single(a => a.Id == r.EntityId);
			IBusinessPayrollReport irc;
			// ReportType is matched exactly; any value other than these two strings gives a
			// contractor-business report, and recruiter reports take neither rate.
			if (r.ReportType == "In house")
			{
				irc = InHousePayrollReport.FromCosts(r, c, superRate);
			}
			else if (r.ReportType == "Recruiter")
			{
				irc = RecruiterPayrollReport.FromCosts(r, c);
			}
			else
			{
				irc = ContractorBusinessPayrollReport.FromCosts(r, c, gstRate, superRate);
			}

			results.Add(irc);
		}

		return results;
	}

	static async Task<IEnumerable<IBusinessPayrollReport>> GenerateReports(Contractor[] contractors,
		IEnumerable<PayrollCosts> payrollCosts, IOrgConfigQuery configQuery)
	{
		var results = new List<IBusinessPayrollReport>();
		// No rows means no weeks to walk, and Min and Max below would throw on an empty sequence.
		if (payrollCosts.Count() == 0)
		{
			return results;
		}

		var startWeek = YummyWeek.FromDate(payrollCosts.Min(a => a.FirstDay));
		var endWeek = YummyWeek.FromDate(payrollCosts.Max(a => a.LastDay));
		var week = YummyWeek.FromDate(startWeek.Date);
		var c = await configQuery.GetCurrentConfig(startWeek.EndDate)
			?? throw new InvalidOperationException($"Organisation config could not be retrieved for {startWeek.EndDate:yyyy-MM-dd}.");
		var gstRate = c.GovernmentGST;
		// Super falls back to 11.0 when the config leaves it null.
		var superRate = c.SuperRate ?? 11.0M;
		var month = startWeek.EndDate.Month;
		while (week.Date <= endWeek.Date)
		{
			// Only rows whose FirstDay equals the week's StartDate exactly are picked up.
			var relevant = payrollCosts.Where(a => a.FirstDay == week.StartDate);
			var weeks = BuildReports(contractors, relevant, gstRate, superRate);
			results.AddRange(weeks);
			week = week.GetNextWeek();
			// month holds the previous week's end month, so this fires once when the end date
			// moves from month 6 to month 7. That week and all later weeks use the reloaded GST
			// rate, and super keeps its old value if the new config has none.
			if (week.EndDate.Month == 7 && month == 6)
			{
				c = await configQuery.GetCurrentConfig(week.EndDate)
					?? throw new InvalidOperationException($"Organisation config could not be retrieved for {week.EndDate:yyyy-MM-dd}.");
				gstRate = c.GovernmentGST;
				superRate = c.SuperRate ?? superRate;
			}

			month = week.EndDate.Month;
		}

		return results;
	}
}
