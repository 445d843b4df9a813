/*
 * Describes a request to update a location, which can be enveloped for sending or accepted into a
 * LocationUpdatedEvent.
 */
using Yummy.Types;

namespace Yummy.List;

public record UpdateLocationCommand(
    Guid   Id,
    int    LocationId,
    string LocationName,
    string Timezone,
    string State,
    string OrgCode,
    string Region,
    string CostCentreCode)
    : IYummyCommand
{
    /// <summary>
    /// Copies every field into the event but assigns a fresh Guid, so the event Id never equals the
    /// command Id, and EventStream takes its default.
    /// </summary>
    public LocationUpdatedEvent Accept() => new(
        Guid.NewGuid(),
        LocationId,
        LocationName,
        Timezone,
        State,
        OrgCode,
        Region,
        CostCentreCode);

    /// <summary>
    /// Wraps the command itself, not the event.
    /// </summary>
    public IEnvelope Envelop(
        string  orgCode,
        string  username,
        string  stationName) 
        => Envelope<UpdateLocationCommand>.Create(
            this,
            orgCode,
            username,
            stationName);
}
