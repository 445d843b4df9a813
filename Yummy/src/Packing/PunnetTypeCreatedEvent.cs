/*
 * Event recording a new punnet type and its pay rate, created by CreatePunnetTypeCommand.Accept
 * with the command's id.
 */
using System;
using Yummy.List;
using Yummy.Types;

namespace Yummy.Packing;

public class PunnetTypeCreatedEvent(Guid id, PunnetType punnetType, decimal punnetPayRate, int eventStream = 50) : IYummyEvent
{
    private readonly Guid id = id;
    private readonly PunnetType punnetType = punnetType;
    private readonly decimal punnetPayRate = punnetPayRate;
    /// <summary>
    /// Every instance reports stream 50, and the private setter allows no change from outside the
    /// class.
    /// </summary>
    public int EventStream { get; private set; } = 50;

    public Guid Id => id;
    public PunnetType PunnetType => punnetType;
    public decimal PunnetPayRate => punnetPayRate;

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<PunnetTypeCreatedEvent>.Create(this, orgCode, username, stationName, id);
    }
}
