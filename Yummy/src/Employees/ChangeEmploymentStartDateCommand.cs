/*
 * Command record that asks to change an employee's employment start date; Envelop wraps it with
 * organisation, user and station details, and Accept turns it into the matching changed event.
 */
using System;
using Yummy.Types;

namespace Yummy.Employees;

#pragma warning disable
public record ChangeEmploymentStartDateCommand (
    Guid Id,
    int EmployeeId,
    DateTime StartDate,
    int ContractorId) : IYummyCommand 
{
    public IEnvelope Envelop(
        string orgCode, string username, string stationName)
        => Envelope<ChangeEmploymentStartDateCommand>.Create(
            message: this,
            orgCode: orgCode,
            username: username,
            stationName: stationName
        );
    /// <summary>
    /// All four fields are copied, but EventStream is not passed, so the event gets its default of
    /// 10.
    /// </summary>
    public EmploymentStartDateChangedEvent Accept() =>
        new( Id: Id, EmployeeId: EmployeeId, StartDate: StartDate, ContractorId: ContractorId);
}
