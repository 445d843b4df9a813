/*
 * Event saying that the piecework flag was set to IsPiecework for every timesheet record in
 * RecordIds. Envelop wraps it with the org code, username and station name, and EventStream is 30
 * unless the caller passes another.
 */
using System;
using Yummy.Types;

namespace Yummy.Work;

public class TimesheetPieceworkFlagFlippedEvent : IYummyEvent
{
    public TimesheetPieceworkFlagFlippedEvent(Guid id, bool isPiecework, int[] recordIds, int eventStream = 30)
    {
        this.Id = id;
        this.IsPiecework = isPiecework;
        this.RecordIds = recordIds;
        this.EventStream = eventStream;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName) => Envelope<TimesheetPieceworkFlagFlippedEvent>.Create(this, orgCode, username, stationName);

    public Guid Id { get; private set; }

    public bool IsPiecework { get; private set; }

    public int[] RecordIds { get; private set; }

    public int EventStream { get; private set; }
}
