/*
 * Totals activity pay per expense and location for display, carrying the location name alongside
 * the id.
 */
using Yummy.Payroll;

namespace Yummy.Financial;

public class LocationCostVM
{
    public LocationCostVM(string expense, int locationId, string locationName, decimal cost)
    {
        Expense = expense;
        LocationId = locationId;
        LocationName = locationName;
        Cost = cost;
    }

    public string Expense { get; private set; }
    public int LocationId { get; private set; }
    public string LocationName { get; private set; }
    public decimal Cost { get; private set; }

    public override string ToString()
    {
        return $"{Expense} at {LocationName}: ${Cost}";
    }


    public static IEnumerable<LocationCostVM> FromPayStats(IEnumerable<EmployeePayStat> paystats)
    {
        // 1xx are fields, the rest are activities.
        var payslipItems =
            paystats.SelectMany(p => p.PayItems).Where(a => a.PayslipItemTypeId < 100);

        // The anonymous-type key compares by value, so items sharing activity name, location id
        // and location name merge into one total. A null LocationId becomes -1, and results sort
        // by location name, then expense.
        var payslipCosts = payslipItems
            .GroupBy(w => new {Expense = w.ActivityName ?? "Other wage", w.LocationId, w.LocationName} )
            .Select(
                g => new LocationCostVM(g.Key.Expense, g.Key.LocationId ?? -1, g.Key.LocationName,
                    g.Sum(a => a.Amount)))
            .ToArray().OrderBy(a => a.LocationName).ThenBy(a=>a.Expense);

        return payslipCosts;
    }
}
