/*
 * Event record stating an employee's employment start date changed; Envelop packs it with
 * organisation code, username and station name for sending.
 */
using System;
using Yummy.Types;

namespace Yummy.Employees;

#pragma warning disable
/// <summary>
/// TerminateEmploymentCommand-style Accept callers omit EventStream, so it stays 10.
/// </summary>
public record EmploymentStartDateChangedEvent (
    Guid Id,
    int EmployeeId,
    DateTime StartDate,
    int ContractorId,
    int EventStream = 10) : IYummyEvent 
{
    public IEnvelope Envelop(
        string orgCode,
        string username,
        string stationName)
        => Envelope<EmploymentStartDateChangedEvent>.Create(
            message: this,
            orgCode: orgCode,
            username: username,
            stationName: stationName
        );
}
