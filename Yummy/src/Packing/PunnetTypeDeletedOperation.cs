/*
 * Operation, neither command nor event, carrying a deleted punnet type under an id; it has no
 * EventStream or Accept, and Envelop passes no extra id.
 */
using System;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Packing;

public class PunnetTypeDeletedOperation(Guid id, PunnetType deletedPunnetType) : IYummyOperation
{
    private readonly Guid id = id;

    public Guid Id => id;
    public PunnetType DeletedPunnetType { get; } = deletedPunnetType;

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<PunnetTypeDeletedOperation>.Create(this, orgCode, username, stationName);
    }
}
