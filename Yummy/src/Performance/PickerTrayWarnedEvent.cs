/*
 * Records a warning against a tray number, issued by IssuedBy at IssuedAt, with the warning type
 * kept as a plain string. Envelop wraps the event with org code, username and station.
 */
using System;
using Yummy.Types;

namespace Yummy.Performance;

public class PickerTrayWarnedEvent : IYummyEvent
{
    private readonly Guid id;
    private readonly DateTime issuedAt;
    private readonly int issuedBy;
    private readonly int trayNumber;
    private readonly string warningType;

    public int EventStream { get; private set; }
    public Guid Id => id;
    public DateTime IssuedAt => issuedAt;
    public int IssuedBy => issuedBy;
    public int TrayNumber => trayNumber;

    public string WarningType => warningType;

    public PickerTrayWarnedEvent(Guid id, DateTime issuedAt, int issuedBy, int trayNumber, string warningType, int eventStream = 40)
    {
        this.id = id;
        this.issuedAt = issuedAt;
        this.issuedBy = issuedBy;
        this.trayNumber = trayNumber;
        this.warningType = warningType;

        // The stream number is set to 40 here, the same value WarningsAcceptedEvent uses.
        EventStream = 40;
    }


    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        // No Id is passed to Envelope.Create.
        return Envelope<PickerTrayWarnedEvent>.Create(this, orgCode, username, stationName);
    }
}
