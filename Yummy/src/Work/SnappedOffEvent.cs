/*
 * Event form of a snap-off: an id, a finish time and record ids, which Envelop wraps with org,
 * user and station names.
 */
using System;
using Yummy.Types;

namespace Yummy.Work;

public class SnappedOffEvent : IYummyEvent
{
    private readonly Guid id;

    public SnappedOffEvent(Guid id, DateTime finishTime, int[] recordIds, int eventStream = 30)
    {
        this.id = id;
        this.FinishTime = finishTime;
        this.RecordIds = recordIds;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName) => Envelope<SnappedOffEvent>.Create(this, orgCode, username, stationName);

    public Guid Id => this.id;

    public DateTime FinishTime { get; private set; }

    public int[] RecordIds { get; private set; }

    /// <summary>
    /// Returns 30 for every instance.
    /// </summary>
    public int EventStream => 30;
}
