/*
 * Event for a lunch time set on several consolidated timesheet records. SetLunchTimeCommand.Accept
 * builds it, passing on the command's id and values unchanged.
 */
using System;
using Yummy.Types;

namespace Yummy.Work;

public class LunchSetEvent : IYummyEvent
{
    public LunchSetEvent(Guid id, float lunchTime, int[] recordIds, int eventStream = 30)
    {
        this.Id = id;
        this.LunchTime = lunchTime;
        this.RecordIds = recordIds;
        this.EventStream = eventStream;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName) => Envelope<LunchSetEvent>.Create(this, orgCode, username, stationName);

    public Guid Id { get; private set; }

    public float LunchTime { get; private set; }

    public int[] RecordIds { get; private set; }

    public int EventStream { get; private set; }
}
