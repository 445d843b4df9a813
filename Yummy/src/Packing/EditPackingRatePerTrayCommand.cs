/*
 * Command to set a new per-tray packing rate for one punnet type; Accept builds the edited event
 * with the same id and values.
 */
using System;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Packing;

public class EditPackingRatePerTrayCommand(Guid id, PunnetType punnetType, decimal? newRate) : IYummyCommand
{
    private readonly Guid id = id;
    private readonly PunnetType punnetType = punnetType;
    /// <summary>
    /// Nullable, and passed to the event unchanged, so a null rate reaches the event as null.
    /// </summary>
    private readonly decimal? newRate = newRate;

    public Guid Id => id;
    public PunnetType PunnetType => punnetType;
    public decimal? NewRate => newRate;

    public PackingRatePerTrayEditedEvent Accept()
    {
        return new PackingRatePerTrayEditedEvent(id, punnetType, newRate);
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<EditPackingRatePerTrayCommand>.Create(this, orgCode, username, stationName, id);
    }
}
