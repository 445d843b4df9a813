/*
 * Records that an employee was deactivated, and why. DeactivateEmployeeCommand.Accept creates it
 * with a fresh id, Envelop wraps it for sending, and EmployeeSummary.Apply sets IsActive to false
 * when the ids match.
 */
namespace Yummy.Employees
{
    public class EmployeeDeactivatedEvent : Yummy.Types.IYummyEvent
    {
        private System.Guid id;
        public System.Guid Id
        {
            get
            {
                return this.id;
            }
        }

        private readonly int employeeId;
        public int EmployeeId
        {
            get { return this.employeeId; }
        }

        /// <summary>
        /// Returns the constant 10, matching EmployeeActivatedEvent, so consumers see both events
        /// under one EventStream value.
        /// </summary>
        public int EventStream
        {
            get { return 10; }
        }

        readonly string reason;
        public string Reason
        {
            get { return this.reason; }
        }

        public EmployeeDeactivatedEvent(System.Guid id, int employeeId, string reason)
        {
            this.id = id;
            this.employeeId = employeeId;
            this.reason = reason;
        }

        public Yummy.Types.IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Yummy.Types.Envelope<EmployeeDeactivatedEvent>.Create(this, orgCode, username, stationName, null);
        }
    }
}
