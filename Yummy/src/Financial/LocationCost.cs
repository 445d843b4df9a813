/*
 * Holds the cost of one expense at one location. It exposes Expense and Cost through IExpenseCost,
 * and ToString shows the location id.
 */
namespace Yummy.Financial;

public class LocationCost : IExpenseCost
{
    public LocationCost(string expense, int locationId, decimal cost)
    {
        Expense = expense;
        LocationId = locationId;
        Cost = cost;
    }

    public string Expense { get; private set; }
    public int LocationId { get; private set; }
    public decimal Cost { get; private set; }

    public override string ToString()
    {
        return $"{Expense} at {LocationId}: ${Cost}";
    }
}
