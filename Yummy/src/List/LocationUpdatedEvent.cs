/*
 * Carries a location's details after an update as an event record, which can be wrapped in an
 * envelope tagged with an organisation code, user name and station name.
 */
using Yummy.Types;

namespace Yummy.List;

public record LocationUpdatedEvent(
    Guid   Id,
    int    LocationId,
    string LocationName,
    string Timezone,
    string State,
    string OrgCode,
    string Region,
    string CostCentreCode,
    int    EventStream = 5) : IYummyEvent, IStayLocal
{
    /// <summary>
    /// Passes this event to Envelope&lt;LocationUpdatedEvent&gt;.Create; the orgCode argument is
    /// separate from the record's own OrgCode.
    /// </summary>
    public IEnvelope Envelop(
        string  orgCode,
        string  username,
        string  stationName) 
        => Envelope<LocationUpdatedEvent>.Create(
            this,
            orgCode,
            username,
            stationName);
}
