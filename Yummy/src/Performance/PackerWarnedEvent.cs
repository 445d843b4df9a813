/*
 * Records a warning issued for IssuedFor by IssuedBy at IssuedAt. The warning type is kept as a
 * plain string rather than a WarningType, and Envelop wraps the event with org code, username and
 * station.
 */
using System;
using Yummy.Types;

namespace Yummy.Performance;

public class PackerWarnedEvent : IYummyEvent
{
    private readonly Guid id;
    private readonly DateTime issuedAt;
    private readonly int issuedBy;
    private readonly int issuedFor;
    private readonly string warningType;

    public int EventStream { get; private set; }
    public Guid Id => id;
    public DateTime IssuedAt => issuedAt;
    public int IssuedBy => issuedBy;
    public int IssuedFor => issuedFor;
    public string WarningType => warningType;

    public PackerWarnedEvent(Guid id, DateTime issuedAt, int issuedBy, int issuedFor, string warningType, int eventStream = 50)
    {
        this.id = id;
        this.issuedAt = issuedAt;
        this.issuedBy = issuedBy;
        this.issuedFor = issuedFor;
        this.warningType = warningType;

        // The stream number is set to the constant 50 here.
        EventStream = 50;
    }


    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        // Unlike the WarningType events, no Id is passed to Envelope.Create.
        return Envelope<PackerWarnedEvent>.Create(this, orgCode, username, stationName);
    }
}
