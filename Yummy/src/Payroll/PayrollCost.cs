/*
 * Pairs one expense label with its per-location costs; Total sums them, giving 0 for an empty
 * array.
 */
using System.Linq;
using Yummy.Financial;

namespace Yummy.Payroll;
public class PayrollCost
{
    public PayrollCost(string expense, LocationCost[] locationCosts)
    {
        Expense = expense;
        LocationCosts = locationCosts;
    }

    public string Expense { get; private set; }
    public LocationCost[] LocationCosts { get; private set; }
    public decimal Total => LocationCosts.Sum(a => a.Cost);
}
