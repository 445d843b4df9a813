namespace Yummy.Picking;

using Yummy.Types;

/// <summary>
/// Command: approve pick rates for a work date. Yields
/// PickingRatesApprovedEvent.
/// </summary>
public class ApprovePickRatesCommand : IYummyCommand
{
    private readonly Guid id;
    private readonly DateTime workDate;
    /// <summary>
    /// Each rate carries its own division and location, independent of the command-level
    /// divisionCode and locationId.
    /// </summary>
    private readonly (int EmployeeId, string DivisionCode, decimal GuaranteedRate, int LocationId)[] approvedRates;
    private readonly string approvedBy;
    private readonly DateTimeOffset approvedAt;
    private readonly float? lunchTimeOverride;
    private readonly string notes;
    private readonly string divisionCode;
    private readonly int locationId;

    /// <summary>
    /// Initializes a new instance of the <see cref="ApprovePickRatesCommand"/>
    /// class.
    /// </summary>
    /// <param name="id">The unique identifier for the command.</param>
    /// <param name="workDate">The work date for the approval.</param>
    /// <param name="approvedRates">The approved rates for each employee.</param>
    /// <param name="approvedBy">The user who approved the rates.</param>
    /// <param name="approvedAt">The timestamp of the approval.</param>
    /// <param name="lunchTimeOverride">Optional lunch time override in
    /// hours.</param>
    /// <param name="notes">Optional notes for the approval.</param>
    /// <param name="divisionCode">Optional division code.</param>
    /// <param name="locationId">Optional location ID.</param>
    public ApprovePickRatesCommand(
        Guid id,
        DateTime workDate,
        (
            int EmployeeId,
            string DivisionCode,
            decimal GuaranteedRate,
            int LocationId)[] approvedRates,
        string approvedBy,
        DateTimeOffset approvedAt,
        float? lunchTimeOverride,
        string notes,
        string divisionCode = "GENERAL",
        int locationId = 1)
    {
        // The array is stored as given, so changes the caller makes to it later show through
        // ApprovedRates.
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

    /// <summary>
    /// Accepts and produces the approval event.
    /// </summary>
    /// <returns>A new PickingRatesApprovedEvent representing the approval.
    /// </returns>
    public PickingRatesApprovedEvent Accept()
    {
        // The event gets a new id rather than the command's id, so one command accepted twice
        // yields two distinct events.
        return new PickingRatesApprovedEvent(
            Guid.NewGuid(),
            this.workDate,
            this.approvedRates,
            this.approvedBy,
            this.approvedAt,
            this.lunchTimeOverride,
            this.notes,
            this.divisionCode,
            this.locationId);
    }

    /// <summary>
    /// Envelops this command into an IEnvelope for dispatch.
    /// </summary>
    /// <param name="orgCode">Organization code.</param>
    /// <param name="username">Username.</param>
    /// <param name="stationName">Station name.</param>
    /// <returns>An IEnvelope wrapping this command.</returns>
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        // Unlike PickBoxesRecordedEvent, no id is passed to the envelope here.
        return Envelope<ApprovePickRatesCommand>.Create(this, orgCode, username, stationName);
    }

    /// <summary>
    /// Gets a unique identifier for this command instance.
    /// </summary>
    public Guid Id => this.id;

    /// <summary>
    /// Gets the work date for the approval.
    /// </summary>
    public DateTime WorkDate => this.workDate;

    /// <summary>
    /// Gets the approved rates for each employee.
    /// </summary>
    public (int EmployeeId, string DivisionCode, decimal GuaranteedRate, int LocationId)[] ApprovedRates => this.approvedRates;

    /// <summary>
    /// Gets the user who approved the rates.
    /// </summary>
    public string ApprovedBy => this.approvedBy;

    /// <summary>
    /// Gets the timestamp when rates were approved.
    /// </summary>
    public DateTimeOffset ApprovedAt => this.approvedAt;

    /// <summary>
    /// Gets the optional lunch time override in hours.
    /// </summary>
    public float? LunchTimeOverride => this.lunchTimeOverride;

    /// <summary>
    /// Gets optional notes for the approval.
    /// </summary>
    public string Notes => this.notes;

    /// <summary>
    /// Gets the optional division code.
    /// </summary>
    public string DivisionCode => this.divisionCode;

    /// <summary>
    /// Gets the optional location ID.
    /// </summary>
    public int LocationId => this.locationId;
}
