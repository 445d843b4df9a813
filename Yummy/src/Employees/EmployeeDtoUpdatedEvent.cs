/*
 * Holds an event Guid, an employee id and a name, and wraps itself with org code, username and
 * station name into an envelope.
 */
using System;
using Yummy.Types;

namespace Yummy.Employees
{
    public record EmployeeDtoUpdatedEvent(
        Guid Id,
        int EmployeeId,
        string Name,
        int EventStream = 10
    ) : IYummyEvent
    {
        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            // The event's Guid Id, not EmployeeId, is the last argument to Envelope.Create.
            return Envelope<EmployeeDtoUpdatedEvent>.Create(this, orgCode, username, stationName, Id);
        }
    }
}
