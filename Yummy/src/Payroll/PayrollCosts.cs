/*
 * Holds the cost lines of one payroll report, which has a report type, an entity id and a date
 * span, and turns them into grouped expense totals. The gross and non-gross views filter lines by
 * cost type id against PayslipItemTypes bounds, then group them by expense label and sum them.
 * Combine folds many period reports into one report per report type and entity, merging lines
 * through MergeCost. ToBusinessReport picks a report builder by report type, and
 * CollapseIntoBusinessCosts runs those builders and filters their breakdowns by division and
 * location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Contractors;
using Yummy.Financial;
using Yummy.Types;

namespace Yummy.Payroll
{
	public class PayrollCosts : IPayCosts
	{
		public const string ReportTypeInHouse = "In house";
		public const string ReportTypeContractor = "Contractor";
		public const string ReportTypeRecruiter = "Recruiter";
		public const string ReportTypeActivity = "Activity cost";

		/// <summary>
		/// The constructor copies the input sequence into this list, so adding lines here leaves
		/// the caller's sequence unchanged. The BasicCost items themselves are not copied.
		/// </summary>
		private readonly List<BasicCost> costs;

		public PayrollCosts(string reportType, int entityId, DateTime firstDay, DateTime lastDay, IEnumerable<BasicCost> costs, IEnumerable<CostCentreCost> costCentreCosts)
		{
			this.ReportType = reportType;
			this.EntityId = entityId;
			this.FirstDay = firstDay;
			this.LastDay = lastDay;
			this.costs = new List<BasicCost>(costs);
			this.CostCentreCosts = costCentreCosts;
		}

		public const string LabelCommission = "Commission";
		public const string LabelWorkcover = "Workcover";
		public const string LabelGst = "GST";

		public string ReportType { get; set; }

		public int EntityId { get; set; }

		public DateTime FirstDay { get; set; }

		public DateTime LastDay { get; set; }

		public IEnumerable<BasicCost> Costs { get { return this.costs; } }

		public IEnumerable<CostCentreCost> CostCentreCosts { get; set; }

		public IEnumerable<Financial.ExpenseCost> GetGrossCosts()
		{
			// Keeps cost types up to MaxGross and labels each line "[DivisionCode] Label". The
			// same label in two divisions therefore stays separate, while lines with the same
			// division and label are summed: "[A] Wages" at 100 and at 50 give one "[A] Wages" at
			// 150.
			return this.Costs.Where(c => c.CostTypeId <= (int)PayslipItemTypes.MaxGross).Select(c => new Financial.ExpenseCost(
				$"[{c.DivisionCode}] {c.Label}",
				c.Cost))
				.GroupBy(c => c.Expense).Select(g => new Financial.ExpenseCost(g.Key, g.Sum(a => a.Cost))).ToList();
		}

		public IEnumerable<Financial.LocationCost> GetGrossCostsByLocation()
		{
			// Works like GetGrossCosts, but the group key also includes LocationId, so one label
			// at two locations gives two entries.
			return this.Costs.Where(c => c.CostTypeId <= (int)PayslipItemTypes.MaxGross).Select(c => new Financial.LocationCost(
				$"[{c.DivisionCode}] {c.Label}",
				c.LocationId,
				c.Cost))
				.GroupBy(c => new { c.Expense, c.LocationId }).Select(g => new Financial.LocationCost(g.Key.Expense, g.Key.LocationId, g.Sum(a => a.Cost)))
				.ToList();
		}

		public IEnumerable<Financial.ExpenseCost> GetNonGrossCosts()
		{
			// Takes cost type ids above MaxGross up to MaxPayId, so types above MaxPayId appear in
			// neither view. The label has no division prefix, so equal labels from different
			// divisions merge into one total.
			return this.Costs.Where(c => c.CostTypeId > (int)PayslipItemTypes.MaxGross && c.CostTypeId <= (int)PayslipItemTypes.MaxPayId).Select(c => new Financial.ExpenseCost(
				c.Label,
				c.Cost))
				.GroupBy(c => c.Expense).Select(g => new Financial.ExpenseCost(g.Key, g.Sum(a => a.Cost))).ToList();
		}

		public YummyDateRange GetPeriod()
		{
			return new YummyDateRange(this.FirstDay, this.LastDay);
		}

		public void MergeCost(BasicCost cost)
		{
			// A match needs equal cost type, division, location and label, and only the first
			// match is used. Without a match the incoming object itself is stored, so later merges
			// change that same object.
			var match = this.costs.FirstOrDefault(a => a.CostTypeId == cost.CostTypeId && a.DivisionCode == cost.DivisionCode && a.LocationId == cost.LocationId && a.Label == cost.Label);

			if (match != null)
			{
				match.AddToCost(cost.Cost);
			}
			else
			{
				this.costs.Add(cost);
			}
		}

		IEnumerable<ICost> IPayCosts.GetCosts()
		{
			return this.costs.Cast<ICost>();
		}

		public static IBusinessPayrollReport ToBusinessReport(PayrollCosts costs, Contractor employer, decimal gstRate, decimal superRate)
		{
			// ReportType is compared by exact string. Contractor, any unknown value and null all
			// fall through to the contractor report. The recruiter builder gets neither rate.
			switch (costs.ReportType)
			{
				case ReportTypeInHouse:
					return InHousePayrollReport.FromCosts(costs, employer, superRate);
				case ReportTypeRecruiter:
					return RecruiterPayrollReport.FromCosts(costs, employer);
				case ReportTypeContractor:
				default:
					return ContractorBusinessPayrollReport.FromCosts(costs, employer, gstRate, superRate);
			}
		}

		public static IEnumerable<IBusinessPayrollReport> ToBusinessReports(IEnumerable<PayrollCosts> payrollCosts, IEnumerable<Contractor> contractors, decimal gstRate, decimal superRate)
		{
			var reports = new List<IBusinessPayrollReport>();

			foreach (var costs in payrollCosts)
			{
				// First throws InvalidOperationException when no contractor has the report's
				// EntityId. With duplicate ids, the first contractor wins.
				var contractor = contractors.First(a => a.Id == costs.EntityId);
				reports.Add(ToBusinessReport(costs, contractor, gstRate, superRate));
			}

			return reports;
		}

		/// <summary>
		/// Do not changeid in between report items because we will be using it as a group identifier for the combined
		/// results. If there were 0 items then nothing to do, just return, there are no reports.
		/// </summary>
		public static IEnumerable<PayrollCosts> Combine(IEnumerable<PayrollCosts> periodreports)
		{
			// Empty input is returned as it is rather than as a new list.
			if (periodreports.Count() == 0)
				return periodreports;

			var reports = new List<PayrollCosts>();
			// Every combined report gets the same span, from the earliest FirstDay to the latest
			// LastDay across all inputs, even for an entity that appears in only some periods. For
			// example, inputs of 1–7 Jan and 8–14 Jan give 1–14 Jan.
			var startDate = periodreports.Min(a => a.FirstDay);
			var endDate = periodreports.Max(a => a.LastDay);
			// Finds or creates the combined report for a report type and entity pair, so the
			// output follows the order in which each pair first appears.
			Func<string, int, PayrollCosts> getSummary = (reportType, id) =>
			{
				var existing = reports.FirstOrDefault(a => a.EntityId == id && a.ReportType == reportType);

				if (existing == null)
				{
					existing = new PayrollCosts(reportType, id, startDate, endDate, new List<BasicCost>(), new List<CostCentreCost>());
					reports.Add(existing);
				}

				return existing;
			};

			foreach (var report in periodreports)
			{
				var combinedReport = getSummary(report.ReportType, report.EntityId);

				foreach (var cost in report.Costs)
				{
					// Each input cost is merged as a copy, so later amounts added in the combined
					// report leave the input reports unchanged.
					combinedReport.MergeCost(cost with { });
				}
			}

			return reports;
		}

		public static IEnumerable<Financial.ExpenseCost> CollapseIntoBusinessCosts(
			IEnumerable<PayrollCosts> pcosts,
			IEnumerable<Contractor> contractors,
			string[] divs,
			int[] locationIds)
		{
			// Null arrays throw, while an empty array turns off filtering on that dimension.
			if (divs == null)
				throw new ArgumentNullException("divs");
			if (locationIds == null)
				throw new ArgumentNullException("locationIds");

			// The GST rate is fixed at 10m and the super rate at 11m here, whatever rates other
			// callers use.
			var businessReports = PayrollCosts.ToBusinessReports(pcosts, contractors, 10m, 11m);
			// A breakdown line is kept when its DivisionCode is in divs, or divs is empty, and its
			// LocationId is in locationIds, or that array is empty. For example, divs ["A"] with
			// no location ids keeps every division A line at every location.
			var costs = businessReports.SelectMany(a => a.GetFullCostBreakdown().Where(b =>
				(divs.Length == 0 || divs.Contains(b.DivisionCode)) &&
				(locationIds.Length == 0 || locationIds.Contains(b.LocationId))
			));
			return BasicCost.CollapseToExpenses(costs);
		}
	}
}
