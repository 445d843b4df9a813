/*
 * A payslip line with its ids resolved into lookup objects for display. FromPayslipItem looks up
 * the type, activity, division and location from supplied lists. ToPayslipItem turns the objects
 * back into ids, and ToBasicCost produces a labelled cost record. It also serves as an IPayCost,
 * reading its ids from the resolved objects.
 */
using Yummy.Financial;
using Yummy.List;
using Yummy.Work;

namespace Yummy.Payroll;

public class PayslipItemDisplayViewModel : IPayCost {
    public int PayslipItemId { get; private set; }
    public int PayslipId { get; private set; }
    public PayslipItemType? ItemType { get; private set; } = null!;
    public TimesheetActivity? Activity { get; private set; }
    public Division? Division { get; private set; }
    public string? Description { get; private set; } = null!;
    public decimal? Quantity { get; private set; }
    public decimal? Rate { get; private set; }
    public decimal Amount { get; private set; }
    public Location? Location { get; private set; }
    public decimal? HoursWorked { get; private set; }
    public DateTime? WorkDate { get; private set; }
    public int? SessionId { get; private set; }
    
    public static PayslipItemDisplayViewModel FromPayslipItem(PayslipItem item, IEnumerable<PayslipItemType> types,
        IEnumerable<TimesheetActivity> activities, IEnumerable<Location> locations, IEnumerable<Division> divisions) {

        // Null when the activity id is null or not in the list; the division lookup below depends
        // on it.
        var act = activities.FirstOrDefault(a => a.Id == item.ActivityId);

        // Single throws unless exactly one type has the item's id; activity, division and location
        // become null when unmatched.
        return new PayslipItemDisplayViewModel() {
            PayslipItemId = item.PayslipItemId,
            PayslipId = item.PayslipId,
            ItemType = types.Single(a => a.Id == item.PayslipItemTypeId),
            Activity = act,
            Division = divisions.FirstOrDefault(a => a.DivisionCode == act?.DivisionCode),
            Amount = item.Amount,
            Description = item.Description,
            Quantity = item.Quantity,
            Rate = item.Rate,
            Location = locations.FirstOrDefault(a => a.Id == item.LocationId),
            HoursWorked = item.HoursWorked,
            WorkDate = item.WorkDate,
            SessionId = item.SessionId,
        };
    }

    /// <summary>
    /// An activity or location id that was not found in the lookups comes back as null, so the
    /// rebuilt item can differ from the one it came from.
    /// </summary>
    public PayslipItem ToPayslipItem() {
        return new PayslipItem(
            PayslipItemId, 
            PayslipId, 
            ItemType!.Id,
            Activity?.Id,
            Description, 
            Quantity, 
            Rate, 
            Amount,
            Location?.Id,
            HoursWorked,
            WorkDate,
            SessionId
        );
    }

    /// <summary>
    /// Types up to MaxGross are labelled with the activity's description and so need an activity;
    /// other types use the type's own description. A missing location is recorded as 0.
    /// </summary>
    public BasicCost ToBasicCost() {
        return ItemType!.Id <= (int)PayslipItemTypes.MaxGross ?
            new BasicCost(
                Activity!.Description,
                ItemType!.Id,
                Location?.Id ?? 0,
                Activity?.DivisionCode,
                Amount) :
            new BasicCost(
                ItemType.Description,
                ItemType.Id,
                Location?.Id ?? 0,
                Activity?.DivisionCode,
                Amount);
    }

    int ICost.CostTypeId => ItemType!.Id;

    decimal ICost.Cost => Amount;
    
    /// <summary>
    /// Ids come from the resolved objects, so an unmatched lookup reads as null.
    /// </summary>
    int? IPayCost.ActivityId => Activity?.Id;
    int? IPayCost.LocationId => Location?.Id;
}
