/*
 * Records that an employee became active again. Envelop wraps it for sending, and
 * EmployeeSummary.Apply sets IsActive to true when the ids match.
 */
namespace Yummy.Employees
{
    public class EmployeeActivatedEvent : Yummy.Types.IYummyEvent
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
        /// Fixed at 10, the same value EmployeeDeactivatedEvent returns, so both events report one
        /// EventStream number.
        /// </summary>
        public int EventStream
        {
            get { return 10; }
        }

        public EmployeeActivatedEvent(System.Guid id, int employeeId)
        {
            this.id = id;
            this.employeeId = employeeId;
        }

        public Yummy.Types.IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Yummy.Types.Envelope<EmployeeActivatedEvent>.Create(this, orgCode, username, stationName, null);
        }
    }
}
