/*
 * Holds a start time and record ids; Accept turns them into a SnappedOnEvent, and Envelop wraps
 * this command with org, user and station names.
 */
using System;
using Yummy.Types;

namespace Yummy.Work;

public class SnapOnCommand : IYummyCommand
{
    private readonly Guid id;

    public SnapOnCommand(Guid id, DateTime startTime, int[] recordIds)
    {
        this.id = id;
        this.StartTime = startTime;
        this.RecordIds = recordIds;
    }

    public SnappedOnEvent Accept()
    {
        // The event gets a new Guid, not this command's Id, and shares the same RecordIds array,
        // so changes to it show in both.
        return new SnappedOnEvent(Guid.NewGuid(), this.StartTime, this.RecordIds, 30);
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName) =>
        Envelope<SnapOnCommand>.Create(this, orgCode, username, stationName);

    public Guid Id => id;

    public DateTime StartTime { get; private set; }

    public int[] RecordIds { get; private set; }
}
