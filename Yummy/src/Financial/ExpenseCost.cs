/*
 * Totals pay and basic costs by expense name, returning the largest totals first.
 */
using Yummy.Payroll;

namespace Yummy.Financial;

public class ExpenseCost : IExpenseCost
{
    public ExpenseCost(string expense, decimal cost)
    {
        Expense = expense;
        Cost = cost;
    }

    public string Expense { get; private set; }
    public decimal Cost { get; private set; }

    public override string ToString()
    {
        return $"{Expense}: ${Cost}";
    }

    public static IEnumerable<ExpenseCost> FromPayStats(IEnumerable<EmployeePayStat> paystats)
    {
        // Each employee's pay items are flattened into one sequence before filtering, so amounts
        // from all employees go into shared totals.
        var payslipItems =
            paystats.SelectMany(p => p.PayItems).Where(a => a.PayslipItemTypeId < 100); // 1xx are fields, leaving us with activities

        // Items with no activity name are pooled under "Other wage". The sort is applied to the
        // finished array, and the result enumerates that array in descending cost order.
        var payslipCosts = payslipItems
            .GroupBy(w => w.ActivityName ?? "Other wage")
            .Select(g =>
                new ExpenseCost(g.Key, g.Sum(a => a.Amount)))
            .ToArray().OrderByDescending(a => a.Cost);

        return payslipCosts;
    }

    /// <summary>
    /// Costs with the same Label are summed into one entry, and the entries are ordered from
    /// highest total down.
    /// </summary>
    public static IEnumerable<ExpenseCost> Combine(IEnumerable<BasicCost> basicCosts)
    {
        var totals = basicCosts
            .GroupBy(c => c.Label)
            .Select(g => new ExpenseCost(g.Key, g.Sum(a => a.Cost)))
            .ToArray()
            .OrderByDescending(a => a.Cost);

        return totals;
    }
}
