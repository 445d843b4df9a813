/*
 * Event for a consolidated timesheet record linked to a work session along with its activity and
 * location. LinkTimeToSessionCommand.Accept builds it using the command's id.
 */
using System;
using Yummy.Types;

namespace Yummy.Work;

public class TimeLinkedToSessionEvent : IYummyEvent
{
    /// <summary>
    /// The sessionId parameter comes after activityId and locationId here, unlike in the command,
    /// so positional callers must keep this order, as Accept does.
    /// </summary>
    public TimeLinkedToSessionEvent(Guid id, int timesheetConsolidatedId, int activityId, int? locationId, int? sessionId, int eventStream = 30)
    {
        this.Id = id;
        this.TimesheetConsolidatedId = timesheetConsolidatedId;
        this.ActivityId = activityId;
        this.LocationId = locationId;
        this.SessionId = sessionId;
        this.EventStream = eventStream;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName) => Envelope<TimeLinkedToSessionEvent>.Create(this, orgCode, username, stationName);

    public Guid Id { get; private set; }

    public int TimesheetConsolidatedId { get; private set; }

    public int ActivityId { get; private set; }

    public int? LocationId { get; private set; }

    public int? SessionId { get; private set; }

    public int EventStream { get; private set; }
}
