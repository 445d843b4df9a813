/*
 * Holds an express-created employee's details together with the numeric employee id, keeping the
 * originating event's Guid as Id. Envelop wraps it through Envelope.Create, and GetEmployeeSummary
 * projects it into an EmployeeSummary.
 */
using System;

using Yummy.Types;

namespace Yummy.Employees
{
    public class ExpressEmployeeCreatedOperation : IYummyOperation
    {
        public Guid Id { get; }
        public int EmployeeId { get; }
        public string FirstName { get; }
        public string LastName { get; }
        public string KnownAs { get; }
        public int ContractorId { get; }
        public int? RecruiterId { get; }

        public ExpressEmployeeCreatedOperation(
            Guid id,
            int employeeId,
            string firstName,
            string lastName,
            string knownAs,
            int contractorId,
            int? recruiterId
            )
        {
            Id = id;
            EmployeeId = employeeId;
            FirstName = firstName;
            LastName = lastName;
            KnownAs = knownAs;
            ContractorId = contractorId;
            RecruiterId = recruiterId;
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<ExpressEmployeeCreatedOperation>.Create(this, orgCode, username, stationName);
        }

        /// <summary>
        /// The true flag and the trailing null are fixed here, so every summary from this operation
        /// has the same values in those two positions, whatever the employee data.
        /// </summary>
        public EmployeeSummary GetEmployeeSummary()
        {
            return new EmployeeSummary(EmployeeId, FirstName, LastName, KnownAs, true, ContractorId, RecruiterId, null);
        }
    }
}
