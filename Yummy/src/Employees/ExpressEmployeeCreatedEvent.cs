/*
 * An immutable record of an employee created through the express path, holding the submitted
 * details under a Guid id. Envelop hands the instance, with org code, user name and station name,
 * to Envelope.Create. Accept pairs the same Guid with the numeric employee id the caller supplies
 * and builds an ExpressEmployeeCreatedOperation from it.
 */
using System;

using Yummy.Types;

namespace Yummy.Employees
{
    public class ExpressEmployeeCreatedEvent : IYummyEvent{
        private readonly Guid id;
        private readonly string firstName;
        private readonly string lastName;
        private readonly string knownAs;
        private readonly int contractorId;
        private readonly DateTime? dateOfBirth;
        private readonly int? recruiterId;

        public ExpressEmployeeCreatedEvent(
            Guid id,
            string firstName,
            string lastName,
            string knownAs,
            int contractorId,
            DateTime? dateOfBirth,
            int? recruiterId,
            int eventStream = (int)EventStreamType.Employee,
            string? passportNumber = null
        )
        {
            this.id = id;
            this.firstName = firstName;
            this.lastName = lastName;
            this.knownAs = knownAs;
            this.contractorId = contractorId;
            this.dateOfBirth = dateOfBirth;
            this.recruiterId = recruiterId;
            EventStream = (int)EventStreamType.Employee;
            PassportNumber = passportNumber;
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<ExpressEmployeeCreatedEvent>.Create(this, orgCode, username, stationName);
        }

        /// <summary>
        /// Only the name fields, contractor and recruiter are copied across, so the operation, and
        /// any summary built from it, has no date of birth or passport number.
        /// </summary>
        public ExpressEmployeeCreatedOperation Accept(int employeeId)
        {
            return new ExpressEmployeeCreatedOperation(id, employeeId, firstName, lastName, knownAs, contractorId, recruiterId);
        }

        public Guid Id { get => id; }
        public string FirstName { get => firstName; }
        public string LastName { get => lastName; }
        public string KnownAs { get => knownAs; }
        public int ContractorId { get => contractorId; }
        public DateTime? DateOfBirth { get => dateOfBirth; }
        public int? RecruiterId { get => recruiterId; }
        /// <summary>
        /// The constructor always sets this to the Employee stream value, whatever is passed for
        /// eventStream.
        /// </summary>
        public int EventStream { get; private set; }
        public string? PassportNumber { get; private set; }
    }
}
