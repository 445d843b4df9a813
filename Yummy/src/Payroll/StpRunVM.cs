/*
 * Presents one pay run's STP state as a bindable view model. The period is derived from the pay
 * run's payroll week, and the summary status is computed by GetStatus from the run's StpHistory
 * records. UpdateStatus stores that status and raises a change notification.
 */
using Yummy.Types;

namespace Yummy.Payroll
{
    public class StpRunVM : BindableBase
    {
        public const string SubmitStatus_NotSent = "Not sent";
        public const string SubmitStatus_Sent = "Sent";
        private string status;
        private bool isFinal;

        public StpRunVM(PayrunSummary payrun, string status, bool isFinal)
        {
            this.Payrun = payrun;
            this.status = status;
            this.isFinal = isFinal;
        }

        public PayrunSummary Payrun { get; private set; }

        /// <summary>
        /// Blank when there is no pay run or the run has no payslips, whatever status was stored.
        /// </summary>
        public string Status { get { if (Payrun == null || Payrun.PayslipCount == 0) { return ""; } else { return status; } } }
        public DateTime PayPeriodStart { get { return this.Payrun.PayrollWeek.Date; } }
        /// <summary>
        /// Start plus six days, so the period covers seven days counting both ends.
        /// </summary>
        public DateTime PayPeriodEnd { get { return this.Payrun.PayrollWeek.Date.AddDays(6); } }
        public DateTime PaymentDate { get { return this.Payrun.PaymentDate; } }

        public bool IsFinal { get { return this.isFinal; } }

        /// <summary>
        /// All records Accepted gives Accepted; otherwise any Rejected gives Rejected; otherwise
        /// any Sent, Pending or Accepted gives Sent. No records, or any other mix, gives Not sent.
        /// For example, one Accepted and one Initialised record give Sent.
        /// </summary>
        static public string GetStatus(StpHistory[] stps)
        {
            string result;
            if (stps == null || stps.Length == 0)
            {
                result = SubmitStatus_NotSent;
            }
            else if (stps.All(a => a.Status == StpHistory.SubmitStatus_Accepted))
            {
                result = StpHistory.SubmitStatus_Accepted;
            }
            else if (stps.Any(a => StpHistory.NotGoodStates.Contains(a.Status)))
            {
                result = StpHistory.SubmitStatus_Rejected;
            }
            else if (stps.Any(a => StpHistory.SentStates.Contains(a.Status)))
            {
                result = SubmitStatus_Sent;
            }
            else
            {
                result = SubmitStatus_NotSent;
            }

            return result;
        }

        /// <summary>
        /// True when any record has IsEOFYFinal set; false for null or empty input.
        /// </summary>
        static public bool GetFinalStatus(StpHistory[] stps)
        {
            if (stps != null)
            {
                if (stps.Any(a => a.IsEOFYFinal))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only status is refreshed here; isFinal keeps the value given to the constructor.
        /// </summary>
        public void UpdateStatus(StpHistory[] stps)
        {
            this.status = GetStatus(stps);
            OnPropertyChanged("Status");
        }
    }
}
