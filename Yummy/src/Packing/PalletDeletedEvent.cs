/*
 * Event recording that a pallet, identified by its Guid, was deleted, with a free-text reason.
 */
using System;
using Yummy.Types;

namespace Yummy.Packing;

public class PalletDeletedEvent : IYummyEvent
{
    public PalletDeletedEvent(Guid id, Guid palletGuid, string reason)
    {
        this.id = id;
        this.palletGuid = palletGuid;
        this.reason = reason;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        // Passes palletGuid, not the event id, to Envelope.Create, as the pallet packed and fixed
        // events also do.
        return Envelope<PalletDeletedEvent>.Create(this, orgCode, username, stationName, palletGuid);
    }

    public int EventStream => 60;

    readonly Guid id;
    public Guid Id => id;
    readonly Guid palletGuid;
    public Guid PalletGuid => palletGuid;
    readonly string reason;
    public string Reason => reason;
}
