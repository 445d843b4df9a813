/*
 * Event recording a corrected pallet: its trays, an optional sale link, a reason, and optionally
 * when it was packed. It reports stream 50, the same as PalletPackedEvent.
 */
using System;
using Yummy.Types;

namespace Yummy.Packing;

public class PalletFixedEvent : IYummyEvent
{
    /// <summary>
    /// packedAt defaults to null when omitted, and saleGuid may be null, so readers of this event
    /// must handle both being absent.
    /// </summary>
    public PalletFixedEvent(Guid id, Guid palletGuid, Guid? saleGuid, PalletTray[] trays, string reason, DateTimeOffset? packedAt = null)
    {
        this.id = id;
        this.palletGuid = palletGuid;
        this.saleGuid = saleGuid;
        this.trays = trays;
        this.reason = reason;
        this.PackedAt = packedAt;
    }
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<PalletFixedEvent>.Create(this, orgCode, username, stationName, palletGuid);
    }

    public int EventStream => 50;
    readonly Guid id;
    public Guid Id => id;
    readonly Guid palletGuid;
    public Guid PalletGuid => palletGuid;

    readonly Guid? saleGuid;
    public Guid? SaleGuid => saleGuid;
    readonly PalletTray[] trays;
    public PalletTray[] Trays => trays;
    readonly string reason;
    public string Reason => reason;

    public DateTimeOffset? PackedAt { get; private set; }
}
