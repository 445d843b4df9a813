/*
 * Carries the data needed to create an employee from a short set of details. Envelop wraps the
 * command for sending. Once an employee number is known, Accept turns it into an
 * ExpressEmployeeCreatedOperation. All fields are readonly and set only by the constructor, so an
 * instance never changes after it is created.
 */
namespace Yummy.Employees
{
    public class CreateExpressEmployeeCommand : Yummy.Types.IYummyCommand
    {
        readonly System.Guid id;
        public System.Guid Id => id;

        readonly string firstName;
        public string FirstName => firstName;

        readonly string lastName;
        public string LastName => lastName;

        readonly string knownAs;
        public string KnownAs => knownAs;

        readonly int contractorId;
        public int ContractorId => contractorId;

        readonly System.DateTime? dateOfBirth;
        public System.DateTime? DateOfBirth => dateOfBirth;

        readonly int? recruiterId;
        public int? RecruiterId => recruiterId;

        readonly string passportNumber;
        public string PassportNumber => passportNumber;

        public CreateExpressEmployeeCommand(System.Guid id, string firstName, string lastName, string knownAs, int contractorId, System.DateTime? dateOfBirth, int? recruiterId, string passportNumber)
        {
            this.id = id;
            this.firstName = firstName;
            this.lastName = lastName;
            this.knownAs = knownAs;
            this.contractorId = contractorId;
            this.dateOfBirth = dateOfBirth;
            this.recruiterId = recruiterId;
            this.passportNumber = passportNumber;
        }

        public Yummy.Types.IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Yummy.Types.Envelope<CreateExpressEmployeeCommand>.Create(this, orgCode, username, stationName, null);
        }

        /// <summary>
        /// Reuses the command's own id as the operation's id and adds the employeeId supplied by
        /// the caller. The date of birth and passport number are not passed on to the operation.
        /// </summary>
        public ExpressEmployeeCreatedOperation Accept(int employeeId)
        {
            return new ExpressEmployeeCreatedOperation(this.id, employeeId, this.firstName, this.lastName, this.knownAs, this.contractorId, this.recruiterId);
        }
    }
}
