using Yummy.Payroll;

namespace Yummy.Financial;

/// <summary>
/// One cost line: its label, cost type, location, division and amount. Only the amount changes
/// after creation (AddToCost).
/// </summary>
public record BasicCost(string Label, int CostTypeId, int LocationId, string DivisionCode, decimal Cost) : ICost
{
    public decimal Cost { get; private set; } = Cost;

    public void AddToCost(decimal amount) => Cost += amount;

    /// <summary>
    /// One expense per label with the summed cost, largest first.
    /// </summary>
    public static IEnumerable<ExpenseCost> CollapseToExpenses(IEnumerable<BasicCost> costs) => ExpenseCost.Combine(costs);
}
