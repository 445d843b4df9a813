/*
 * Event announcing an opened employee account; Envelop wraps it with organisation, user and
 * station details through Envelope.Create.
 */
using System;
using Yummy.Types;

namespace Yummy.Employees;

public record EmployeeAccountOpenedEvent(
    Guid Id,
    EmployeeAccount Account,
    int EventStream = 10
) : IYummyEvent
{
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<EmployeeAccountOpenedEvent>.Create(this, orgCode, username, stationName);
    }
}
