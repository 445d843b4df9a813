/*
 * Operation carrying the updated info of a punnet type under an id; unlike PunnetTypeUpdatedEvent
 * it holds only the new value, not the old one.
 */
using System;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Packing;

public class PunnetTypeInfoUpdatedOperation(Guid id, PunnetType updatedInfo) : IYummyOperation
{
    private readonly Guid id = id;

    public Guid Id => id;
    public PunnetType UpdatedInfo { get; } = updatedInfo;

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<PunnetTypeInfoUpdatedOperation>.Create(this, orgCode, username, stationName);
    }
}
