/*
 * Records that a warning type was replaced, carrying both the old and the new value.
 * EditWarningTypeCommand.Accept builds it with the command's Id.
 */
using System;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Performance;

public class WarningTypeEditedEvent : IYummyEvent
{
    private readonly Guid id;
    private readonly WarningType oldWarningType;
    private readonly WarningType newWarningType;

    public int EventStream { get; private set; }
    public Guid Id => id;
    public WarningType OldWarningType => oldWarningType;
    public WarningType NewWarningType => newWarningType;

    public WarningTypeEditedEvent(Guid id, WarningType oldWarningType, WarningType newWarningType, int eventStream = (int)EventStreams.Performance)
    {
        this.id = id;
        this.oldWarningType = oldWarningType;
        this.newWarningType = newWarningType;

        // The stream is fixed to Performance in the constructor.
        EventStream = (int)EventStreams.Performance;
    }


    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        // The Id is passed to Envelope.Create along with org code, username and station.
        return Envelope<WarningTypeEditedEvent>.Create(this, orgCode, username, stationName, id);
    }
}
