/*
 * Event saying that one timesheet record, named by TimesheetRecordId, was deleted. Envelop wraps
 * it with the org code, username and station name, and EventStream is 30 unless the caller passes
 * another.
 */
using System;
using Yummy.Types;

namespace Yummy.Work;

public class WorkRecordDeletedEvent : IYummyEvent
{
    public WorkRecordDeletedEvent(Guid id, int timesheetRecordId, int eventStream = 30)
    {
        this.Id = id;
        this.TimesheetRecordId = timesheetRecordId;
        this.EventStream = eventStream;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName) => Envelope<WorkRecordDeletedEvent>.Create(this, orgCode, username, stationName);

    public Guid Id { get; private set; }

    public int TimesheetRecordId { get; private set; }

    public int EventStream { get; private set; }
}
