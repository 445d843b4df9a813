/*
 * Message that records a failed send, holding a description of that send and its error text. Each
 * instance gets a new Guid and can wrap itself in an envelope that carries org, user and station
 * values.
 */
using System;

namespace Yummy.Types;

public class CrashMessage : IMessage
{
    public Guid Id { get; private set; }
    public string MessageDetails { get; private set; }
    public string ErrorMessage { get; private set; }

    public CrashMessage(string messageDetails, string errorMessage)
    {
        Id = Guid.NewGuid();
        MessageDetails = messageDetails;
        ErrorMessage = errorMessage;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<CrashMessage>.Create(this, orgCode, username, stationName);
    }
}
