/*
 * Holds the cost of one expense at one location for one contractor, with ids kept as plain
 * integers. ToString shows those ids rather than names.
 */
namespace Yummy.Financial;

public class LocationContractorCost
{
    public LocationContractorCost(string expense, int locationId, int contractorId, decimal cost)
    {
        Expense = expense;
        LocationId = locationId;
        ContractorId = contractorId;
        Cost = cost;
    }

    public string Expense { get; private set; }
    public int LocationId { get; private set; }
    public int ContractorId { get; private set; }
    public decimal Cost { get; private set; }

    public override string ToString()
    {
        return $"{Expense} at {LocationId} for {ContractorId}: ${Cost}";
    }
}
