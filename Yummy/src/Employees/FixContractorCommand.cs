/*
 * Command asking to replace an employee's contractor for a given start date; Envelop wraps it with
 * org, user and station details.
 */
using Yummy.Types;

namespace Yummy.Employees;


//intention to fix a contractor
public record FixContractorCommand(Guid Id, int EmployeeId, DateTime StartDate, int OldContractorId, int NewContractorId) 
    : IYummyCommand
{
    public IEnvelope Envelop(string orgCode, string username, string stationName) => Envelope<FixContractorCommand>.Create(this, orgCode, username, stationName);
    /// <summary>
    /// Copies each of the command's five fields; the event's EventStream stays at its default of
    /// 10.
    /// </summary>
    public ContractorFixedEvent Accept() => new(Id, EmployeeId, StartDate, OldContractorId, NewContractorId);
}
