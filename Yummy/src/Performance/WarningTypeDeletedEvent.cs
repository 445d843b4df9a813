/*
 * Records that a warning type was deleted. DeleteWarningTypeCommand.Accept builds it with the
 * command's Id and the same WarningType.
 */
using System;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Performance;

public class WarningTypeDeletedEvent : IYummyEvent
{
    private readonly Guid id;
    private readonly WarningType warningType;

    public int EventStream { get; private set; }
    public Guid Id => id;
    public WarningType WarningType => warningType;

    public WarningTypeDeletedEvent(Guid id, WarningType warningType, int eventStream = (int)EventStreams.Performance)
    {
        this.id = id;
        this.warningType = warningType;

        // The stream is fixed to Performance in the constructor.
        EventStream = (int)EventStreams.Performance;
    }


    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        // The Id is passed to Envelope.Create along with the caller details.
        return Envelope<WarningTypeDeletedEvent>.Create(this, orgCode, username, stationName, id);
    }
}
