/*
 * Records a batch of Warning objects issued together under one event Id, placed on the Performance
 * stream.
 */
using System;
using Yummy.Types;

namespace Yummy.Performance;

public class WarningsIssuedEvent : IYummyEvent
{
    private readonly Guid id;
    private readonly Warning[] warnings;

    public int EventStream { get; private set; }
    public Guid Id => id;
    public Warning[] Warnings => warnings;

    public WarningsIssuedEvent(Guid id, Warning[] warnings, int eventStream = (int)EventStreams.Performance)
    {
        this.id = id;
        this.warnings = warnings;

        EventStream = (int)EventStreams.Performance;
    }


    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        // Id is passed to Envelope.Create alongside org code, username and station, as in the
        // WarningType events.
        return Envelope<WarningsIssuedEvent>.Create(this, orgCode, username, stationName, Id);
    }
}
