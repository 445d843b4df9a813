/*
 * Event recording a deleted punnet type, created by DeletePunnetTypeCommand.Accept with the
 * command's id; it reports stream 50 and passes that id to Envelope.Create.
 */
using System;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Packing;

public class PunnetTypeDeletedEvent(Guid id, PunnetType punnetType, int eventStream = 50) : IYummyEvent
{
    private readonly Guid id = id;
    private readonly PunnetType punnetType = punnetType;
    public int EventStream { get; private set; } = 50;

    public Guid Id => id;
    public PunnetType PunnetType => punnetType;

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<PunnetTypeDeletedEvent>.Create(this, orgCode, username, stationName, id);
    }
}
