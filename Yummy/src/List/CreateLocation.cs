/*
 * Pairs a location-creation command with its event. Accept copies every command field except Id
 * into the event. Each type can wrap itself in an envelope.
 */
namespace Yummy.List;

/// <summary>
/// EventStream defaults to 5, the value the region-change event fixes. The event also implements
/// IStayLocal, as the exhume event does.
/// </summary>
public record LocationCreatedEvent(Guid Id, string LocationName, string Timezone, string Region,
        string State, string OrgCode, string CostCentreCode, int EventStream = 5) :
    IYummyEvent, IStayLocal
{
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<LocationCreatedEvent>.Create(this, orgCode, username, stationName);
    }
}

public record CreateLocationCommand(Guid Id, string LocationName, string Timezone, string Region, string State,
    string OrgCode, string CostCentreCode) : IYummyCommand
{
    public LocationCreatedEvent Accept()
    {
        // A new Guid gives the event its own identity, and EventStream is left at its default.
        return new(Guid.NewGuid(), LocationName, Timezone, Region, State, OrgCode, CostCentreCode);
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<CreateLocationCommand>.Create(this, orgCode, username, stationName);
    }
}
