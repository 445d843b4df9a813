/*
 * Command and event for exhuming a location by its integer id. Accept issues the event under a new
 * Guid and carries only LocationId over.
 */
using System.ComponentModel.DataAnnotations;

namespace Yummy.List;

/// <summary>
/// EventStream defaults to 5, matching the other location events.
/// </summary>
public record LocationExhumedEvent(Guid Id, int LocationId, int EventStream = 5)
    : IYummyEvent, IStayLocal
{
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<LocationExhumedEvent>.Create(this, orgCode, username, stationName);
    }
}

public record ExhumeLocationCommand(Guid Id, int LocationId) : IYummyCommand
{
    public LocationExhumedEvent Accept()
    {
        return new(Guid.NewGuid(), this.LocationId);
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<ExhumeLocationCommand>.Create(this, orgCode, username, stationName);
    }
}
