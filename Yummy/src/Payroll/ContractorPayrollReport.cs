/*
 * Produces a weekly contractor payroll report by summing payslip costs and applying the
 * contractor's commission and work cover rates. FromPayslips computes every amount once and passes
 * them, with the total, to the constructor. The derived properties recompute the subtotal, GST and
 * total from the stored amounts using the same formula.
 */
using Yummy.Contractors;
using Yummy.Types;

namespace Yummy.Payroll
{
    public class ContractorPayrollReport
    {
        public ContractorPayrollReport(DateTime WeekStarting, int ContractorId, string ContractorName, decimal CommissionRate, decimal WorkCoverRate, decimal GSTRate, decimal Gross, decimal Super, decimal Commission, decimal WorkCover, decimal Supervision, decimal Rent, decimal Total)
        {
            this.WeekStarting = WeekStarting;
            this.ContractorId = ContractorId;
            this.ContractorName = ContractorName;
            this.CommissionRate = CommissionRate;
            this.WorkCoverRate = WorkCoverRate;
            this.GSTRate = GSTRate;
            this.Gross = Gross;
            this.Super = Super;
            this.Commission = Commission;
            this.WorkCover = WorkCover;
            this.Supervision = Supervision;
            this.Rent = Rent;
            this.Total = Total;
        }

        public DateTime WeekStarting { get; private set; }
        /// <summary>
        /// The week spans seven days, so the end date is six days after the start.
        /// </summary>
        public DateTime EndDate => WeekStarting.AddDays(6);

        public int ContractorId { get; private set; }
        public string ContractorName { get; private set; }

        public decimal CommissionRate { get; private set; }
        public decimal WorkCoverRate { get; private set; }
        public decimal GSTRate { get; private set; }

        public decimal Gross { get; private set; }
        public decimal Super { get; private set; }
        public decimal Commission { get; private set; }
        public decimal WorkCover { get; private set; }
        public decimal Supervision { get; private set; }
        public decimal Rent { get; private set; }
        public decimal Total { get; private set; }

        public decimal SubTotal => Gross + Super + Commission + WorkCover + Supervision;
        public decimal GstAmount => this.SubTotal * this.GSTRate;
        public decimal TotalCalculated => this.SubTotal + this.GstAmount + Rent;

        /// <summary>
        /// An empty payslip sequence gives zero for every sum and so a zero total. Work cover here
        /// always includes super, no payroll tax is charged and supervision is always zero. For
        /// example, gross 1000, super 100, commission 0.05 and work cover 0.02 give 50 and 22, a
        /// subtotal of 1172, GST at 0.1 of 117.20 and, with rent 30, a total of 1319.20.
        /// </summary>
        public static ContractorPayrollReport FromPayslips(YummyWeek week, IEnumerable<IPayCosts> payslips, Contractor contractor, decimal gstRate)
        {
            var gross = payslips.Sum(a => a.GrossPay);
            var super = payslips.Sum(a => a.SuperPayable);
            var tax = payslips.Sum(a => a.Tax);

            var commission = contractor.Commission * gross;
            var workCover = contractor.WorkCover * (gross + super);
            var supervision = 0;

            var rent = payslips.Sum(a => a.Rent);
            var subTotal = gross + super + commission + workCover + supervision;
            var gst = subTotal * gstRate;

            var total = subTotal + rent + gst;            
            return new ContractorPayrollReport(week.Date, contractor.Id, contractor.BusinessName, contractor.Commission, contractor.WorkCover, gstRate, gross, super, commission, workCover, supervision, rent, total);
        }
    }
}
