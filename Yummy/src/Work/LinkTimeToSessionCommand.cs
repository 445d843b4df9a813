namespace Yummy.Work;

using System;
using Types;

/// <summary>Links a consolidated timesheet record to a work session, taking its activity and location.</summary>
public record LinkTimeToSessionCommand(Guid Id, int TimesheetConsolidatedId, int SessionId, int ActivityId, int? LocationId) : IYummyCommand
{
    public IEnvelope Envelop(string orgCode, string username, string stationName) =>
        Envelope<LinkTimeToSessionCommand>.Create(this, orgCode, username, stationName);

    public TimeLinkedToSessionEvent Accept() => new(Id, TimesheetConsolidatedId, ActivityId, LocationId, SessionId);
}
