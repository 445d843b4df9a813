/*
 * Event recording an employee's employment record with its start date and contractor; EventStream
 * is 10 unless given.
 */
using Yummy.Types;

namespace Yummy.Employees
{
    public record EmploymentRecordAddedEvent(Guid Id, int EmployeeId , DateTime StartDate, int ContractorId, int EventStream = 10) : IYummyEvent
    {
        public IEnvelope Envelop(string orgCode, string username, string stationName) => Envelope<EmploymentRecordAddedEvent>.Create(this, orgCode, username, stationName);
    }
  
   
}
