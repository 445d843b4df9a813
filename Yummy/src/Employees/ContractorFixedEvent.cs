/*
 * Event recording that an employee's contractor for a given start date changed from the old id to
 * the new one.
 */
using Yummy.Types;

namespace Yummy.Employees;


public record ContractorFixedEvent(Guid Id, int EmployeeId, DateTime StartDate, int OldContractorId, int NewContractorId, 
    int EventStream = 10) 
    : IYummyEvent
{
    public IEnvelope Envelop(string orgCode, string username, string stationName) => Envelope<ContractorFixedEvent>.Create(this, orgCode, username, stationName);
}
