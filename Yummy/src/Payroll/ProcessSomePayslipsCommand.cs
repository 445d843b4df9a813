/*
 * Queued command asking for payslips to be processed for a pay period, limited to the employees
 * whose ids it carries, with an optional payment date. Its values are fixed by the constructor,
 * and Envelop wraps it with the organisation, user and station.
 */
using Yummy.Types;

namespace Yummy.Payroll
{
    public class ProcessSomePayslipsCommand : IYummyQueuedCommand
    {
        private readonly Guid id;
        private readonly DateTime payPeriodStart;
        private readonly int[] employeeIds;
        private readonly DateTime? paymentDate;

        public ProcessSomePayslipsCommand(Guid id, DateTime payPeriodStart, int[] employeeIds, DateTime? paymentDate)
        {
            this.id = id;
            this.payPeriodStart = payPeriodStart;
            // The array reference is kept as given and EmployeeIds returns that same array, so
            // later changes the caller makes to it show through.
            this.employeeIds = employeeIds;
            this.paymentDate = paymentDate;
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<ProcessSomePayslipsCommand>.Create(this, orgCode, username, stationName);
        }

        public Guid Id => id;
        public DateTime PayPeriodStart => payPeriodStart;
        public int[] EmployeeIds => employeeIds;
        public DateTime? PaymentDate => paymentDate;
    }
}
