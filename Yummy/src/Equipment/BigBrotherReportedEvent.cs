/*
 * Carries a geoposition report tied to an id as a read-only event. Envelop passes the event to
 * Envelope.Create, together with the caller's organisation code, user name and station name, to
 * build an IEnvelope.
 */
using System;
using Newtonsoft.Json;
using Yummy.Types;

namespace Yummy.Equipment;

public class BigBrotherReportedEvent : IYummyEvent, IMessage, IDontClogTheLog
{
    private readonly Guid id;
    private readonly Geoposition geoposition;

    public int EventStream { get; private set; }

    public Guid Id
    {
        get { return id; }
    }

    public Geoposition Geoposition
    {
        get { return geoposition; }
    }

    public BigBrotherReportedEvent(Guid id, Geoposition geoposition, int eventStream = 92)
    {
        this.id = id;
        this.geoposition = geoposition;
        EventStream = 92;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<BigBrotherReportedEvent>.Create(this, orgCode, username, stationName);
    }
}
