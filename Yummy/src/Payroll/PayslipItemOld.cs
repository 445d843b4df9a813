/*
 * A payslip line with the same fields as PayslipItem except hours worked, work date and session.
 * Its values are fixed at construction and it is exposed as an IPayCost.
 */
using Yummy.Financial;

namespace Yummy.Payroll;

public class PayslipItemOld : IPayCost {
    public PayslipItemOld(
        int payslipItemId, 
        int payslipId, 
        int payslipItemTypeId,
        int? activityId,
        string? description, 
        decimal? quantity,
        decimal? rate,
        decimal amount,
        int? locationId) {

        PayslipItemId = payslipItemId;
        PayslipId = payslipId;
        PayslipItemTypeId = payslipItemTypeId;
        ActivityId = activityId;
        Description = description;
        Quantity = quantity;
        Rate = rate;
        Amount = amount;
        LocationId = locationId;
    }

    public int PayslipItemId { get; private set; }
    public int PayslipId { get; private set; }
    public int PayslipItemTypeId { get; private set; }
    public int? ActivityId { get; private set; } 
    public string? Description { get; private set; } = null!;
    public decimal? Quantity { get; private set; }
    public decimal? Rate { get; private set; }
    public decimal Amount { get; private set; }
    public int? LocationId { get; private set; }
    
    /// <summary>
    /// The type id and amount are mapped to the cost type and cost as in PayslipItem.
    /// </summary>
    int ICost.CostTypeId => PayslipItemTypeId;

    decimal ICost.Cost => Amount;
}
