/*
 * Records an edited per-punnet packing rate as an event fixed to stream 90, and wraps it with the
 * organisation, user and station in an envelope for passing on.
 */
using System;
using Yummy.Types;

namespace Yummy.Packing;

public class PackingRatePerPunnetEditedEvent : IYummyEvent
{
    private readonly Guid id;
    private readonly PunnetPayRate rate;
    public Guid Id => id;
    public PunnetPayRate Rate => rate;
    public int EventStream { get; private set; }

    /// <summary>
    /// The eventStream argument is ignored; the stream is always 90.
    /// </summary>
    public PackingRatePerPunnetEditedEvent(Guid id, PunnetPayRate rate, int eventStream = 90)
    {
        this.id = id;
        this.rate = rate;
        this.EventStream = 90;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        // Unlike the claim command's envelope, this call also passes the event id to Create.
        return Envelope<PackingRatePerPunnetEditedEvent>.Create(this, orgCode, username, stationName, id);
    }
}
