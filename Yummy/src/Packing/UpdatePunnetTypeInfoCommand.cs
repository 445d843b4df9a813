/*
 * Command to change a punnet type, carrying both the old and new values so the resulting event
 * records the change in full.
 */
using System;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Packing;

public class UpdatePunnetTypeInfoCommand(Guid id, PunnetType oldPunnetType, PunnetType newPunnetType) : IYummyCommand
{
    private readonly Guid id = id;
    private readonly PunnetType oldPunnetType = oldPunnetType;
    private readonly PunnetType newPunnetType = newPunnetType;

    public Guid Id => id;
    public PunnetType OldPunnetType => oldPunnetType;
    public PunnetType NewPunnetType => newPunnetType;

    /// <summary>
    /// The updated event reuses this command's id, and Envelop passes the same id to
    /// Envelope.Create.
    /// </summary>
    public PunnetTypeUpdatedEvent Accept()
    {
        return new PunnetTypeUpdatedEvent(id, oldPunnetType, newPunnetType);
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<UpdatePunnetTypeInfoCommand>.Create(this, orgCode, username, stationName, id);
    }
}
