/*
 * Event recording a punnet type change as a before and after pair, created by
 * UpdatePunnetTypeInfoCommand.Accept with the command's id.
 */
using System;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Packing;

public class PunnetTypeUpdatedEvent(Guid id, PunnetType oldPunnetType, PunnetType newPunnetType, int eventStream = 50) : IYummyEvent
{
    private readonly Guid id = id;
    private readonly PunnetType oldPunnetType = oldPunnetType;
    private readonly PunnetType newPunnetType = newPunnetType;
    public Guid Id => id;
    /// <summary>
    /// Reports stream 50 for every instance, like the other punnet type events.
    /// </summary>
    public int EventStream { get; private set; } = 50;
    public PunnetType OldPunnetType => oldPunnetType;
    public PunnetType NewPunnetType => newPunnetType;

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<PunnetTypeUpdatedEvent>.Create(this, orgCode, username, stationName, id);
    }
}
