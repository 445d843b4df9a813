/*
 * Builds a year-to-date summary for one contractor by adding up a list of weekly payroll reports
 * into bindable totals. The constructor is the only place the totals are computed. It writes each
 * total through its property setter, and each setter stores the value and raises a change
 * notification under the property's own name. Only the first report's id and name are kept, but
 * every report in the list is added into the totals, whatever contractor it belongs to.
 */
using Yummy.Payroll;
using Yummy.Types;
using System.Collections.Generic;
using System.Linq;

namespace ZensaRix.Financial
{
    public class ContractorYTDReportVM : BindableBase
    {

        int contractorId;
        string contractorName;
        decimal commission;
        decimal gross;
        decimal gstAmount;
        decimal rent;
        decimal super;
        decimal supervision;
        decimal total;
        decimal workCover;

        /// <summary>
        /// Enumerable.Sum over an empty decimal sequence returns 0, so an empty list gives all-zero
        /// totals, a ContractorId of 0 and a null ContractorName.
        /// </summary>
        public ContractorYTDReportVM(List<ContractorPayrollReport> weeklyReports)
        {
            // This guard is needed because First() throws on an empty list.
            if (weeklyReports.Count > 0)
            {
                ContractorId = weeklyReports.First().ContractorId;
                ContractorName = weeklyReports.First().ContractorName;
            }
            Commission = weeklyReports.Sum(a => a.Commission);
            Gross = weeklyReports.Sum(a => a.Gross);
            GSTAmount = weeklyReports.Sum(a => a.GstAmount);
            Rent = weeklyReports.Sum(a => a.Rent);
            Super = weeklyReports.Sum(a => a.Super);
            // Total adds up each report's TotalCalculated value. For example, weeks of 100 and 150
            // give a Total of 250.
            Total = weeklyReports.Sum(a => a.TotalCalculated);
            Supervision = weeklyReports.Sum(a => a.Supervision);
            WorkCover = weeklyReports.Sum(a => a.WorkCover);
        }

        public int ContractorId
        {
            get { return contractorId; }
            set
            {
                contractorId = value;
                // The string must match the property name exactly, or bound controls will not
                // refresh when the value changes.
                OnPropertyChanged("ContractorId");
            }
        }

        public string ContractorName
        {
            get { return contractorName; }
            set
            {
                contractorName = value;
                OnPropertyChanged("ContractorName");
            }
        }

        public decimal Commission
        {
            get { return commission; }
            set
            {
                commission = value;
                OnPropertyChanged("Commission");
            }
        }

        public decimal Gross
        {
            get { return gross; }
            set
            {
                gross = value;
                OnPropertyChanged("Gross");
            }
        }

        public decimal GSTAmount
        {
            get { return gstAmount; }
            set
            {
                gstAmount = value;
                OnPropertyChanged("GSTAmount");
            }
        }

        public decimal Rent
        {
            get { return rent; }
            set
            {
                rent = value;
                OnPropertyChanged("Rent");
            }
        }

        public decimal Super
        {
            get { return super; }
            set
            {
                super = value;
                OnPropertyChanged("Super");
            }
        }

        public decimal Supervision
        {
            get { return supervision; }
            set
            {
                supervision = value;
                OnPropertyChanged("Supervision");
            }
        }

        public decimal Total
        {
            get { return total; }
            set
            {
                total = value;
                OnPropertyChanged("Total");
            }
        }

        public decimal WorkCover
        {
            get { return workCover; }
            set
            {
                workCover = value;
                OnPropertyChanged("WorkCover");
            }
        }
    }
}
