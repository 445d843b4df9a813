namespace Yummy.Picking;

using Yummy.Types;

/// <summary>
/// Event: the average tray weight was set.
/// </summary>
/// <param name="id">Event id.</param>
/// <param name="workDate">Work date.</param>
/// <param name="divisionCode">Division code.</param>
/// <param name="locationId">Location id.</param>
/// <param name="netAvgWeight">Net average weight.</param>
/// <param name="unitName">Unit name.</param>
/// <param name="respect">The respect flag.
/// </param>
public class AverageTrayWeightSetEvent(
    Guid id,
    DateTime workDate,
    string divisionCode,
    int locationId,
    decimal netAvgWeight,
    string unitName,
    bool respect,
    int eventStream = 40) : IYummyEvent
{
    /// <summary>
    /// eventStream is not stored; the EventStream property always returns 40 whatever value is
    /// passed.
    /// </summary>
    private readonly Guid id = id;
    private readonly DateTime workDate = workDate;
    private readonly string divisionCode = divisionCode;
    private readonly int locationId = locationId;
    private readonly decimal netAvgWeight = netAvgWeight;
    private readonly string unitName = unitName;
    /// <summary>
    /// Carried as given; nothing in this class reads or checks it.
    /// </summary>
    private readonly bool respect = respect;

    /// <summary>
    /// Envelops this event into an IEnvelope for dispatch.
    /// </summary>
    /// <param name="orgCode">Organization code.</param>
    /// <param name="username">Username.</param>
    /// <param name="stationName">Station name.</param>
    /// <returns>An IEnvelope wrapping this event.</returns>
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<AverageTrayWeightSetEvent>.Create(this, orgCode, username, stationName);
    }

    /// <summary>
    /// Gets a unique identifier for this event instance.
    /// </summary>
    public Guid Id => this.id;

    /// <summary>
    /// Gets the work date.
    /// </summary>
    public DateTime WorkDate => this.workDate;

    /// <summary>
    /// Gets the division code.
    /// </summary>
    public string DivisionCode => this.divisionCode;

    /// <summary>
    /// Gets the location id.
    /// </summary>
    public int LocationId => this.locationId;

    /// <summary>
    /// Gets the net average weight.
    /// </summary>
    public decimal NetAvgWeight => this.netAvgWeight;

    /// <summary>
    /// Gets the unit name.
    /// </summary>
    public string UnitName => this.unitName;

    /// <summary>
    /// Gets the respect flag.
    /// </summary>
    public bool Respect => this.respect;

    /// <summary>
    /// Gets the event stream identifier.
    /// </summary>
    public int EventStream => 40;
}
