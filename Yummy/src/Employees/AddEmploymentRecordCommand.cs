/*
 * Command to add an employment record, wrapped for transport with the org code, username and
 * station name.
 */
using Yummy.Types;

namespace Yummy.Employees
{
    public record AddEmploymentRecordCommand(Guid Id,int EmployeeId, DateTime StartDate, int ContractorId) : IYummyCommand
    {
        public IEnvelope Envelop(string orgCode, string username, string stationName) => Envelope<AddEmploymentRecordCommand>.Create(this,orgCode,username,stationName);
        /// <summary>
        /// The resulting event keeps its default EventStream of 10.
        /// </summary>
        public EmploymentRecordAddedEvent Accept() => new (Id, EmployeeId, StartDate, ContractorId);
    }
}
