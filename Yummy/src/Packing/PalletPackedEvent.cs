/*
 * Event recording that a pallet was packed: when, by which packer, its trays, an estimated
 * delivery date, and an optional central number and customer id. Envelop passes palletGuid to
 * Envelope.Create, like the fixed and deleted pallet events.
 */
using System;
using Yummy.Types;

namespace Yummy.Packing;

public class PalletPackedEvent : IYummyEvent
{
    /// <summary>
    /// centralNumber and customerId are nullable, while packedAt carries an offset and
    /// estimatedDeliveryDate is a plain DateTime.
    /// </summary>
    public PalletPackedEvent(Guid id, Guid palletGuid, int? centralNumber, DateTimeOffset packedAt, DateTime estimatedDeliveryDate, PalletTray[] trays, string packer, int? customerId)
    {
        this.id = id;
        this.palletGuid = palletGuid;
        this.centralNumber = centralNumber;
        this.packedAt = packedAt;
        this.estimatedDeliveryDate = estimatedDeliveryDate;
        // The trays array is stored by reference, so later changes to the caller's array show
        // through Trays.
        this.trays = trays;
        this.packer = packer;
        this.customerId = customerId;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<PalletPackedEvent>.Create(this, orgCode, username, stationName, palletGuid);
    }

    public int EventStream => 50;

    readonly Guid id;
    public Guid Id => id;
    readonly Guid palletGuid;
    public Guid PalletGuid => palletGuid;

    readonly int? centralNumber;
    public int? CentralNumber => centralNumber;
    readonly DateTimeOffset packedAt;
    public DateTimeOffset PackedAt => packedAt;
    readonly DateTime estimatedDeliveryDate;
    public DateTime EstimatedDeliveryDate => estimatedDeliveryDate;
    readonly PalletTray[] trays;
    public PalletTray[] Trays => trays;
    readonly string packer;
    public string Packer => packer;
    readonly int? customerId;
    public int? CustomerId => customerId;
}
