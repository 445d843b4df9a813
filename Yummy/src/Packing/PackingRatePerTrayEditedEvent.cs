/*
 * Event recording a new per-tray packing rate for a punnet type;
 * EditPackingRatePerTrayCommand.Accept creates it with the command's id.
 */
using System;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Packing;

public class PackingRatePerTrayEditedEvent : IYummyEvent
{
    private readonly Guid id;
    private readonly PunnetType punnetType;
    /// <summary>
    /// Null when the command carried no rate.
    /// </summary>
    private readonly decimal? newRate;
    public Guid Id => id;
    public PunnetType PunnetType => punnetType;
    public decimal? NewRate => newRate;
    public int EventStream { get; private set; }

    public PackingRatePerTrayEditedEvent(Guid id, PunnetType punnetType, decimal? newRate, int eventStream = 90)
    {
        this.id = id;
        this.punnetType = punnetType;
        this.newRate = newRate;
        // Every instance reports stream 90, whatever eventStream value the constructor receives.
        this.EventStream = 90;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<PackingRatePerTrayEditedEvent>.Create(this, orgCode, username, stationName, id);
    }
}
