/*
 * Asks for one employee to be deactivated, with a reason. Envelop wraps it for sending, and Accept
 * turns it into the matching EmployeeDeactivatedEvent.
 */
namespace Yummy.Employees
{
    public class DeactivateEmployeeCommand : Yummy.Types.IYummyCommand 
    {
        private System.Guid id;
        public System.Guid Id
        {
            get
            {
                return this.id;
            }
        }

        readonly string reason;
        public string Reason
        {
            get { return this.reason; }
        }

        readonly int employeeId;
        public int EmployeeId { get { return this.employeeId; } }

        public DeactivateEmployeeCommand(System.Guid id, int employeeId, string reason)
        {
            this.id = id;
            this.employeeId = employeeId;
            this.reason = reason;
        }

        public Yummy.Types.IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Yummy.Types.Envelope<DeactivateEmployeeCommand>.Create(this, orgCode, username, stationName, null);
        }

        /// <summary>
        /// The event gets a new Guid rather than the command's id, so each call yields a distinct
        /// event id, even for the same command.
        /// </summary>
        public EmployeeDeactivatedEvent Accept()
        {
            return new EmployeeDeactivatedEvent(System.Guid.NewGuid(), this.employeeId, this.reason);
        }
    }

}
