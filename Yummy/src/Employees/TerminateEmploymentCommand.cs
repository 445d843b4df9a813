/*
 * Command record asking to end an employee's employment on a given termination date; it can be
 * wrapped in an envelope with organisation, user and station, or accepted into
 * EmploymentTerminatedEvent.
 */
using System;
using Yummy.Types;

namespace Yummy.Employees;
#pragma warning disable
public record TerminateEmploymentCommand(
    Guid Id,
    int EmployeeId,
    DateTime StartDate,
    int ContractorId,
    DateTime TerminationDate) : IYummyCommand 
{
    public IEnvelope Envelop(
        string orgCode,
        string username,
        string stationName)
        => Envelope<TerminateEmploymentCommand>.Create(
            message: this,
            orgCode: orgCode,
            username: username,
            stationName: stationName
        );
    /// <summary>
    /// Copies all five command fields into the event; EventStream is left out, so the event keeps
    /// its default of 10.
    /// </summary>
    public EmploymentTerminatedEvent Accept() =>
        new(Id: Id, EmployeeId: EmployeeId, StartDate: StartDate,
            ContractorId: ContractorId, TerminationDate: TerminationDate);
}
