/*
 * Closing and deleting employee accounts are each modelled as a command record and an event
 * record; a command's Accept copies its fields into the matching event with stream 10. Every
 * record can wrap itself through Envelope<T>.Create, adding organization code, user name and
 * station name.
 */
using System;
using Yummy.Types;
using Yummy.Employees;

namespace Yummy.Employees
{
    public record CloseEmployeeAccountCommand(Guid Id, int AccountId, DateTime ClosingDate) : IYummyCommand
    {
        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<CloseEmployeeAccountCommand>.Create(this, orgCode, username, stationName);
        }

        /// <summary>
        /// The 10 passed here matches the event's default EventStream.
        /// </summary>
        public EmployeeAccountClosedEvent Accept() => new(Id, AccountId, ClosingDate, 10);
    }

    /// <summary>
    /// EventStream defaults to 10, so an event built without it joins the same stream as one from
    /// Accept.
    /// </summary>
    public record EmployeeAccountClosedEvent(Guid Id, int AccountId, DateTime ClosingDate, int EventStream = 10) : IYummyEvent
    {
        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<EmployeeAccountClosedEvent>.Create(this, orgCode, username, stationName);
        }
    }

    public record DeleteEmployeeAccountCommand(Guid Id, int AccountId) : IYummyCommand
    {
        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<DeleteEmployeeAccountCommand>.Create(this, orgCode, username, stationName);
        }

        /// <summary>
        /// Id and AccountId pass through unchanged.
        /// </summary>
        public EmployeeAccountDeletedEvent Accept() => new(Id, AccountId, 10);
    }

    public record EmployeeAccountDeletedEvent(Guid Id, int AccountId, int EventStream = 10) : IYummyEvent
    {
        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<EmployeeAccountDeletedEvent>.Create(this, orgCode, username, stationName);
        }
    }
}
