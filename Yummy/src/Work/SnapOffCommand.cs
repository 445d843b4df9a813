/*
 * Holds a finish time and record ids; Accept turns them into a SnappedOffEvent, and Envelop wraps
 * this command with org, user and station names.
 */
using System;
using Yummy.Types;

namespace Yummy.Work;

public class SnapOffCommand : IYummyCommand
{
    private readonly Guid id;

    public SnapOffCommand(Guid id, DateTime finishTime, int[] recordIds)
    {
        this.id = id;
        this.FinishTime = finishTime;
        this.RecordIds = recordIds;
    }

    public SnappedOffEvent Accept()
    {
        // The event gets a new Guid, not this command's Id, and shares the same RecordIds array,
        // so changes to it show in both.
        return new SnappedOffEvent(Guid.NewGuid(), this.FinishTime, this.RecordIds, 30);
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName) =>
        Envelope<SnapOffCommand>.Create(this, orgCode, username, stationName);

    public Guid Id => id;

    public DateTime FinishTime { get; private set; }

    public int[] RecordIds { get; private set; }
}
