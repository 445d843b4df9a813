/*
 * Command to send a registration email to one employee. Envelop wraps the command with
 * organisation, user and station context, and Accept builds the matching sent event.
 */
using System;
using Microsoft.Extensions.Logging;
using Yummy.Types;

namespace Yummy.Worker;

public record SendRegisterEmailCommand(
    Guid Id,
    int EmployeeId

) : IYummyCommand
{
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<SendRegisterEmailCommand>.Create(this, orgCode, username, stationName);
    }


    public RegisterEmailSentEvent Accept()
    {
        // Id and EmployeeId are copied from the command unchanged; the third argument is always
        // 10.
        return new RegisterEmailSentEvent(Id, EmployeeId, 10);
    }
}
