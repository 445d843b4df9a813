/*
 * Event record stating an employment ended on TerminationDate, keyed by employee, start date and
 * contractor; Envelop wraps it with organisation, user and station details.
 */
using System;
using Yummy.Types;

namespace Yummy.Employees;

#pragma warning disable
/// <summary>
/// EventStream defaults to 10 when not given.
/// </summary>
public record EmploymentTerminatedEvent(
    Guid Id,
    int EmployeeId,
    DateTime StartDate,
    int ContractorId,
    DateTime TerminationDate,
    int EventStream = 10) : IYummyEvent 
{
    public IEnvelope Envelop(
        string orgCode,
        string username,
        string stationName)
        => Envelope<EmploymentTerminatedEvent>.Create(
            message: this,
            orgCode: orgCode,
            username: username,
            stationName: stationName
        );
}
