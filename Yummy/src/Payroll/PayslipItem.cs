/*
 * One line of a payslip: an item type, optional activity and location ids, quantity, rate and
 * amount, plus hours, work date and session. Values are fixed at construction, and the ICost
 * members expose the type id and amount as the cost type and cost.
 */
using System;
using Yummy.Financial;

namespace Yummy.Payroll;

public class PayslipItem : IPayCost {
    /// <summary>
    /// The last three parameters default to null, so callers with no hours, date or session can
    /// omit them.
    /// </summary>
    public PayslipItem(
        int payslipItemId, 
        int payslipId, 
        int payslipItemTypeId,
        int? activityId,
        string? description, 
        decimal? quantity,
        decimal? rate,
        decimal amount,
        int? locationId,
        decimal? hoursWorked = null,
        DateTime? workDate = null,
        int? sessionId = null) {

        PayslipItemId = payslipItemId;
        PayslipId = payslipId;
        PayslipItemTypeId = payslipItemTypeId;
        ActivityId = activityId;
        Description = description;
        Quantity = quantity;
        Rate = rate;
        Amount = amount;
        LocationId = locationId;

        HoursWorked = hoursWorked;
        WorkDate = workDate;
        SessionId = sessionId;
    }

    public int PayslipItemId { get; private set; }
    public int PayslipId { get; private set; }
    public int PayslipItemTypeId { get; private set; }
    /// <summary>
    /// ActivityId and LocationId meet IPayCost through these public properties; only the ICost
    /// members are written out explicitly.
    /// </summary>
    public int? ActivityId { get; private set; } 
    public string? Description { get; private set; } = null!;
    public decimal? Quantity { get; private set; }
    public decimal? Rate { get; private set; }
    public decimal Amount { get; private set; }
    public int? LocationId { get; private set; }
    public decimal? HoursWorked { get; private set; }
    public DateTime? WorkDate { get; private set; }
    public int? SessionId { get; private set; }
    
    int ICost.CostTypeId => PayslipItemTypeId;

    decimal ICost.Cost => Amount;
}
