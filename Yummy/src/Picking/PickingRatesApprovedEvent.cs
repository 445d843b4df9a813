/*
 * Records the sign-off of picking rates for one work date at one division and location, together
 * with who approved them and when. Each approved rate is a tuple of pick unit id, nickname,
 * decimal rate and per-clamshell rate. The array is kept in a readonly field and returned as the
 * same reference. The event goes on its own picking-rate stream and is enveloped without passing
 * its Id.
 */
using Yummy.Types;

namespace Yummy.Picking;

/// <summary>
/// Event fired when rates for picking are approved.
/// </summary>
[Message("picking_rates_approved", 1)]
public class PickingRatesApprovedEvent : IYummyEvent
{
    /// <summary>
    /// lunchTimeOverride and notes may be null. Callers that omit the last two arguments get
    /// division code "GENERAL" and location 1.
    /// </summary>
    public PickingRatesApprovedEvent(
        Guid id,
        DateTime workDate,
        (int pickUnitId, string nickname, decimal rate, int ratePerClamshell)[] approvedRates,
        string approvedBy,
        DateTimeOffset approvedAt,
        float? lunchTimeOverride,
        string? notes,
        string divisionCode = "GENERAL",
        int locationId = 1)
    {
        this.id = id;
        this.workDate = workDate;
        this.approvedRates = approvedRates;
        this.approvedBy = approvedBy;
        this.approvedAt = approvedAt;
        this.lunchTimeOverride = lunchTimeOverride;
        this.notes = notes;
        this.divisionCode = divisionCode;
        this.locationId = locationId;
    }

    private readonly Guid id;
    private readonly DateTime workDate;
    private readonly (int pickUnitId, string nickname, decimal rate, int ratePerClamshell)[] approvedRates;
    private readonly string approvedBy;
    private readonly DateTimeOffset approvedAt;
    private readonly float? lunchTimeOverride;
    private readonly string? notes;
    private readonly string divisionCode;
    private readonly int locationId;

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<PickingRatesApprovedEvent>.Create(this, orgCode, username, stationName);
    }

    /// <summary>
    /// Rate approvals are kept on a stream separate from both timesheet and pick-record activity.
    /// </summary>
    public int EventStream => (int)EventStreamId.PickingRateEvents;
    public Guid Id => id;
    public DateTime WorkDate => workDate;
    public (int pickUnitId, string nickname, decimal rate, int ratePerClamshell)[] ApprovedRates => approvedRates;
    public string ApprovedBy => approvedBy;
    public DateTimeOffset ApprovedAt => approvedAt;
    public float? LunchTimeOverride => lunchTimeOverride;
    public string? Notes => notes;
    public string DivisionCode => divisionCode;
    public int LocationId => locationId;
}
