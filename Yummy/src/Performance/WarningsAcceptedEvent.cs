/*
 * Records the acceptance of a set of warnings, listed by their Ids, under an event Id of its own.
 */
using System;
using Yummy.Types;

namespace Yummy.Performance;

public class WarningsAcceptedEvent : IYummyEvent
{
    private readonly Guid id;
    private readonly Guid[] warningIds;

    public int EventStream { get; private set; }
    public Guid Id => id;
    public Guid[] WarningIds => warningIds;

    public WarningsAcceptedEvent(Guid id, Guid[] warningIds, int eventStream = 40)
    {
        this.id = id;
        this.warningIds = warningIds;

        // The stream number is set to 40, as in PickerTrayWarnedEvent.
        EventStream = 40;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        // No Id is passed to Envelope.Create.
        return Envelope<WarningsAcceptedEvent>.Create(this, orgCode, username, stationName);
    }
}
