/*
 * Command to create a punnet type with a decimal pay rate; Accept yields the matching created
 * event and Envelop wraps the command.
 */
using System;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Packing;

public class CreatePunnetTypeCommand(Guid id, PunnetType punnetType, decimal punnetPayRate) : IYummyCommand
{
    private readonly Guid id = id;
    private readonly PunnetType punnetType = punnetType;
    private readonly decimal punnetPayRate = punnetPayRate;

    public Guid Id => id;
    public PunnetType PunnetType => punnetType;
    public decimal PunnetPayRate => punnetPayRate;

    /// <summary>
    /// The event reuses this command's id rather than a new Guid, and Envelop also passes the same
    /// id to Envelope.Create.
    /// </summary>
    public PunnetTypeCreatedEvent Accept()
    {
        return new PunnetTypeCreatedEvent(id, punnetType, punnetPayRate);
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<CreatePunnetTypeCommand>.Create(this, orgCode, username, stationName, id);
    }
}
