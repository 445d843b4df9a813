/*
 * Command to delete a punnet type; Accept gives a deleted event carrying the same id and punnet
 * type, and Envelop passes that id on to Envelope.Create.
 */
using System;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Packing;

public class DeletePunnetTypeCommand(Guid id, PunnetType punnetType) : IYummyCommand
{
    private readonly Guid id = id;
    private readonly PunnetType punnetType = punnetType;

    public Guid Id => id;
    public PunnetType PunnetType => punnetType;

    public PunnetTypeDeletedEvent Accept()
    {
        return new PunnetTypeDeletedEvent(id, punnetType);
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<DeletePunnetTypeCommand>.Create(this, orgCode, username, stationName, id);
    }
}
