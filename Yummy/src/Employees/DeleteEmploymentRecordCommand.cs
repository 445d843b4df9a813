using Yummy.Types;

namespace Yummy.Employees;

/// <summary>
/// Delete an employement record for an employee.
/// </summary>
/// <param name="Id">Employment record identifier</param>
/// <param name="EmployeeId">Employee identifier</param>
/// <param name="StartDate">Start date</param>
/// <param name="ContractorId">Contractor identifier</param>
public record DeleteEmploymentRecordCommand(
    Guid Id,
    int EmployeeId,
    DateTime StartDate,
    int ContractorId) : IYummyCommand
{
    /// <summary>
    /// Wraps this command with sender details: organisation code, username and station name.
    /// </summary>
    public IEnvelope Envelop(string orgCode, string username, string stationName) =>
        Envelope<DeleteEmploymentRecordCommand>.Create(this, orgCode, username, stationName);

    /// <summary>
    /// Produces the matching deleted event, copying all four fields unchanged.
    /// </summary>
    public EmploymentRecordDeletedEvent
        Accept()
    {
        return new EmploymentRecordDeletedEvent(
            Id,
            EmployeeId,
            StartDate,
            ContractorId,
            10);

    }
}
