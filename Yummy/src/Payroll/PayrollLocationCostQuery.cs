/*
 * Builds a per-location payroll cost list for a date range from three queries: payslip totals by
 * expense, hourly costs by location and piece work costs by location. The payslip totals are the
 * amounts reported. The hourly and piece work results only supply the shares used to spread those
 * totals over locations. Totals that cannot be split go in under location 0, and eight named
 * payslip lines are appended unchanged at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Financial;

namespace Yummy.Payroll
{
	public class PayrollLocationCostQuery : ILocationCostQuery
	{
		private readonly ILocationCostQuery payslipWageAreaCostQuery;
		private readonly ILocationCostQuery hourlyCostQuery;
		private readonly ILocationCostQuery piecemealCostQuery;

		public PayrollLocationCostQuery(ILocationCostQuery payslipWageAreaCostQuery, ILocationCostQuery hourlyCostQuery, ILocationCostQuery piecemealCostQuery)
		{
			this.payslipWageAreaCostQuery = payslipWageAreaCostQuery;
			this.hourlyCostQuery = hourlyCostQuery;
			this.piecemealCostQuery = piecemealCostQuery;
		}

		public async Task<IEnumerable<LocationCost>> GetCostAsync(DateTime startDate, DateTime endDate)
		{
			var results = new List<LocationCost>();

			// The three queries are awaited one after another, not concurrently.
			var payslipCosts = await this.payslipWageAreaCostQuery.GetCostAsync(startDate, endDate);
			var hourlyCosts = await this.hourlyCostQuery.GetCostAsync(startDate, endDate);
			var piecemealCosts = await this.piecemealCostQuery.GetCostAsync(startDate, endDate);

			var piecemealExpenses = piecemealCosts.Select(a => a.Expense).Distinct();

			foreach (var piecemealExpense in piecemealExpenses)
			{
				var piecemealPayslipCost = payslipCosts.Where(a => a.Expense == piecemealExpense).Sum(a => a.Cost);
				var piecemealCostsForExpense = piecemealCosts.Where(a => a.Expense == piecemealExpense);
				var piecemealSum = piecemealCostsForExpense.Sum(a => a.Cost);

				// With no positive payslip amount the expense is dropped. A zero piece work sum gives
				// no shares to split by, so the payslip total goes in unsplit under location 0.
				if (piecemealPayslipCost > 0 && piecemealSum == 0) {
					results.Add(new LocationCost(piecemealExpense, 0, piecemealPayslipCost));
				}
				else if (piecemealPayslipCost > 0) {
					foreach (var cost in piecemealCostsForExpense)
					{
						// Each location gets its share of the piece work sum times the payslip
						// total. For example, piece work of 30 at location 1 and 70 at location 2
						// with a payslip total of 200 gives 60 and 140.
						var fac = cost.Cost / piecemealSum;
						var payrollplus = fac * piecemealPayslipCost;
						results.Add(new LocationCost(cost.Expense, cost.LocationId, payrollplus));
					}
				}
			}

			// Keeps payslip lines with a positive cost that are not listed in NonPiecemealCosts
			// and were not handled as piece work above. Each goes in whole under location 0. A
			// piece work expense whose payslip total is not positive is dropped both here and
			// above.
			var nonPiecemealCosts = payslipCosts.Where(a => !PayrollCostConstants.NonPiecemealCosts.Contains(a.Expense) && a.Cost > 0).Where(a => !piecemealExpenses.Contains(a.Expense)).ToList();

			foreach (var cost in nonPiecemealCosts)
			{
				results.Add(new LocationCost(cost.Expense, 0, cost.Cost));
			}

			// The payslip "Hourly" total is spread by the hourly query's shares, under the hourly
			// lines' own expense labels. For example, hourly costs of 10 at location 1 and 30 at
			// location 2 with a payslip total of 400 give 100 and 300.
			var nonProportionedHourly = payslipCosts.Where(a => a.Expense == "Hourly").Sum(a => a.Cost);
			var proportionedHourly = hourlyCosts.Sum(a => a.Cost);

			if (nonProportionedHourly > 0)
			{
				if (proportionedHourly > 0)
				{
					foreach (var cost in hourlyCosts)
					{
						var newCost = (cost.Cost / proportionedHourly) * nonProportionedHourly;

						results.Add(new LocationCost(cost.Expense, cost.LocationId, newCost));
					}
				}
				else {
					// we dont know what we didn't look up. all hours were calculated manually. 
					results.Add(new LocationCost("Hourly manual entry", 0, nonProportionedHourly));
				}
			}

			// First throws InvalidOperationException if the payslip results lack any of these
			// labels. For each label only the first line is added, as it is.
			results.Add(payslipCosts.First(a => a.Expense == "Other"));
			results.Add(payslipCosts.First(a => a.Expense == "Tax"));
			results.Add(payslipCosts.First(a => a.Expense == "Super"));
			results.Add(payslipCosts.First(a => a.Expense == "Child Support"));
			results.Add(payslipCosts.First(a => a.Expense == "Rent"));
			results.Add(payslipCosts.First(a => a.Expense == "Misc"));
			results.Add(payslipCosts.First(a => a.Expense == "Owner Wage"));
			results.Add(payslipCosts.First(a => a.Expense == "Owner Super"));

			return results;
		}
	}
}
