/*
 * Flattens payslip items into one row each, taking employee and employer data from the owning
 * payslip and activity, division and location data from the item, and can then roll those rows up
 * into summed costs. FromPayslips calls FromPayslipItem for every item of every payslip, and
 * ToBasicCosts groups such rows into BasicCost values.
 */
using Yummy.Financial;

namespace Yummy.Payroll;

/// <summary>
/// Fields up to OrgCode describe who and where; the later nullable fields carry per-item measures,
/// of which FromPayslipItem always sets UnitName and UnitMeasure to null.
/// </summary>
public record PayItemFlat(
    int PayslipItemId,
    int PayslipId,
    int EmployeeId,
    string EmployeeName,
    int ContractorId,
    string EmployerName,
    int CostTypeId,
    string CostTypeName,
    int? ActivityId,
    string DivisionCode,
    string DivisionName,
    string DivisionCostCentreCode,
    string ActivityName,   
    int? LocationId,
    string State,
    string Region,
    string LocationName,
    string LocationCostCentreCode,
    string OrgCode,

    string? Category,
    string? GlCode,
    decimal? Quantity,
    decimal? Rate,
    decimal Cost,
    string? UnitName,
    string? UnitMeasure,
    decimal? HoursWorked,
    DateTime? WorkDate,
    int? SessionId
) : IPayCost
{
    /// <summary>
    /// The item type is read without a null check, while a missing activity, division or location
    /// just leaves its fields null.
    /// </summary>
    public static PayItemFlat FromPayslipItem(PayslipItemDisplayViewModel item, PayslipDisplayViewModel payslip)
    {
        var activity = item.Activity;
        var pit = item.ItemType;
        var division = item.Division;
        var location = item.Location;

        // Category prefers the activity's category and falls back to the division name; with no
        // activity and a division named "X", the category is "X".
        string? category = activity?.Category ?? division?.Name;

        return new PayItemFlat(
            PayslipItemId: item.PayslipItemId,
            PayslipId: item.PayslipId,

            EmployeeId: payslip.EmployeeId,
            EmployeeName: payslip.EmployeeName,
            ContractorId: payslip.ContractorId,
            EmployerName: payslip.EmployerName,

            CostTypeId: pit.Id,
            CostTypeName: pit.Description,
            ActivityId: activity?.Id,

            DivisionCode: activity?.DivisionCode,
            DivisionName: division?.Name,
            DivisionCostCentreCode: division?.CostCentreCode,
            ActivityName: activity?.Description,


            LocationId: location?.Id,
            State: location?.State,
            Region: location?.Region,
            LocationName: location?.LocationName,
            LocationCostCentreCode: location?.CostCentreCode,
            OrgCode: location?.OrgCode,

            Category: category,
            GlCode: activity?.GLCode,
            Quantity: item.Quantity,
            Rate: item.Rate,
            Cost: item.Amount,
            UnitName: null,
            UnitMeasure: null,
            HoursWorked: item.HoursWorked,
            WorkDate: item.WorkDate,
            SessionId: item.SessionId
        );
    }

    /// <summary>
    /// Evaluated lazily; rows come out in payslip order, then in each payslip's item order.
    /// </summary>
    public static IEnumerable<PayItemFlat> FromPayslips(IEnumerable<PayslipDisplayViewModel> payslips)
    {
        return payslips.SelectMany(p =>
            p.PayslipItems.Select(i => FromPayslipItem(i, p)));
    }

    public static IEnumerable<BasicCost> ToBasicCosts(IEnumerable<PayItemFlat> pitems)
    {
        // Rows that share activity name and id, cost type, location and division code collapse
        // into one with Cost summed; rows costing 10 and 15 give one of 25.
        var costs = pitems.GroupBy(pi => new
        {
            pi.ActivityName,
            pi.ActivityId,
            pi.CostTypeId,
            pi.LocationId,
            pi.DivisionCode,
        }).Select(g => new
        {
            g.Key.ActivityName,
            g.Key.ActivityId,
            g.Key.CostTypeId,
            g.Key.LocationId,
            g.Key.DivisionCode,
            Cost = g.Sum(a => a.Cost)
        });

        // The activity name becomes the label, and a missing location id becomes 0.
        return costs.Select(pi => new BasicCost(
            Label: pi.ActivityName,
            CostTypeId: pi.CostTypeId,
            LocationId: pi.LocationId ?? 0,
            DivisionCode: pi.DivisionCode,
            Cost: pi.Cost    
        ));
    }
}
