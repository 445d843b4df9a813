/*
 * Event record saying an employment record was deleted, keyed by employee, start date and
 * contractor; Envelop wraps it with the caller's organisation, user and station.
 */
using System;
using Yummy.Types;

namespace Yummy.Employees;

#pragma warning disable
/// <summary>
/// EventStream is 10 unless a caller supplies another value.
/// </summary>
public record EmploymentRecordDeletedEvent(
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
        => Envelope<EmploymentRecordDeletedEvent>.Create(
            message: this,
            orgCode: orgCode,
            username: username,
            stationName: stationName
        );
}
