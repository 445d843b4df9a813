/*
 * Command asking to open an employee account; Accept turns it into the matching opened event,
 * which reuses the command's Id and Account.
 */
using System;
using Yummy.Types;

namespace Yummy.Employees;

public record OpenEmployeeAccountCommand(Guid Id, EmployeeAccount Account) : IYummyCommand
{
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<OpenEmployeeAccountCommand>.Create(this, orgCode, username, stationName);
    }

    public EmployeeAccountOpenedEvent Accept()
    {
        // Stream 10 is passed explicitly and equals the event's default stream.
        return new EmployeeAccountOpenedEvent(Id, Account, EventStream: 10);
    }
}
