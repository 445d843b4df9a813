/*
 * Holds one day's pay rate for a division, location and unit, with its approval details and notes.
 * All values are set once by the constructor and have private setters, so other code can only read
 * them.
 */
namespace Yummy.Performance;
public class DailyWorkRate {
    public DailyWorkRate(DateTime workDate, string divisionCode, int locationId, int unitId, 
        string unitName, decimal? lunchTimeOverride, decimal rate, string approvedBy, DateTimeOffset? approvedAt,
        string notes, int payBy) {
        // Arguments are stored as given, without checks; LunchTimeOverride and ApprovedAt may be
        // null.
        WorkDate = workDate;
        DivisionCode = divisionCode;
        LocationId = locationId;
        UnitId = unitId;
        UnitName = unitName;
        LunchTimeOverride = lunchTimeOverride;
        Rate = rate;
        ApprovedBy = approvedBy;
        ApprovedAt = approvedAt;
        Notes = notes;
        PayBy = payBy;
    }
    public DateTime WorkDate { get; private set; }
    public string DivisionCode { get; private set; }
    public int LocationId { get; private set; }
    public int UnitId { get; private set; }
    public string UnitName { get; private set; }
    public decimal? LunchTimeOverride { get; private set; }
    public decimal Rate { get; private set; }
    public string ApprovedBy { get; private set; }
    public DateTimeOffset? ApprovedAt { get; private set; }
    public string Notes { get; private set; }
    public int PayBy { get; private set; }
}
