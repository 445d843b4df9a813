using Yummy.Types;

namespace Yummy.Payroll
{
    /// <summary>
    /// Command to process payroll for a specified pay period.
    /// </summary>
    public class ProcessPayrollCommand : IYummyQueuedCommand
    {
        private readonly Guid id;
        private readonly DateTime payPeriodStart;
        private readonly DateTime? paymentDate;

        /// <summary>
        /// Constructor for ProcessPayrollCommand
        /// </summary>
        /// <param name="id">The command's id</param>
        /// <param name="payPeriodStart">The first day of the pay period to process</param>
        /// <param name="paymentDate">Optional payment date for the payslips.</param>
        public ProcessPayrollCommand(Guid id, DateTime payPeriodStart, DateTime? paymentDate)
        {
            this.id = id;
            this.payPeriodStart = payPeriodStart;
            this.paymentDate = paymentDate;
        }

        /// <summary>
        /// The event gets a fresh id of its own and carries this command's id, so the event can be
        /// traced back to the command that caused it.
        /// </summary>
        public PayrollProcessedEvent Accept(DateTimeOffset processStart, DateTimeOffset processEnd)
        {
            return new PayrollProcessedEvent(Guid.NewGuid(), id, payPeriodStart, processStart, processEnd);
        }

        /// <summary>
        /// No extra key is passed here, unlike the STP and rename commands, which give one
        /// explicitly.
        /// </summary>
        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<ProcessPayrollCommand>.Create(this, orgCode, username, stationName);
        }

        public Guid Id => id;

        public DateTime PayPeriodStart => payPeriodStart;

        public DateTime? PaymentDate => paymentDate;
    }
}
