/*
 * Command to edit a per-punnet packing rate, carried as a PunnetPayRate that bundles the effective
 * date, punnet type id and the two pay amounts.
 */
using System;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Packing;

public class EditPackingRatePerPunnetCommand(Guid id, PunnetPayRate punnetPayRate) : IYummyCommand
{
    private readonly Guid id = id;
    private readonly PunnetPayRate punnetPayRate = punnetPayRate;

    public Guid Id => id;
    public PunnetPayRate PunnetPayRate => punnetPayRate;

    /// <summary>
    /// The edited event keeps this command's id, so both share one Guid.
    /// </summary>
    public PackingRatePerPunnetEditedEvent Accept()
    {
        return new PackingRatePerPunnetEditedEvent(id, punnetPayRate);
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<EditPackingRatePerPunnetCommand>.Create(this, orgCode, username, stationName, id);
    }
}
