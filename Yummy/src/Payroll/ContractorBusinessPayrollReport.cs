/*
 * Builds an immutable per-period payroll report for a contractor business from payslips, flat pay
 * items or precomputed PayrollCosts. Each factory turns its input into a list of CostCentreCost
 * rows and lets AppendBusinessCosts add the contractor's super (when absent), commission, work
 * cover, payroll tax and GST rows to that list. It then wraps the list in CostCentres and hands it
 * to Create, which reads the amounts through IPayCosts and the rates from the Contractor. The
 * report then derives its subtotal, GST and total from the stored amounts.
 */
using Yummy.Contractors;
using Yummy.Financial;
using Yummy.Types;

namespace Yummy.Payroll
{
    public class ContractorBusinessPayrollReport : IBusinessPayrollReport
    {
        public ContractorBusinessPayrollReport(DateTime periodStart, DateTime periodEnd, int contractorId, string businessName, string businessABN, decimal grossWage, decimal commissionRate, decimal workCoverRate, decimal payrollTaxRate, decimal gstRate, decimal super, decimal commission, decimal workCover, decimal payrollTax, decimal rent, CostCentres costCentres)
        {
            this.PeriodStart = periodStart;
            this.PeriodEnd = periodEnd;
            this.ContractorId = contractorId;
            this.BusinessName = businessName;
            this.BusinessABN = businessABN;

            this.GrossWage = grossWage;
            this.CommissionRate = commissionRate;
            this.WorkCoverRate = workCoverRate;
            this.PayrollTaxRate = payrollTaxRate;
            this.GSTRate = gstRate;
            this.Super = super;
            this.Commission = commission;
            this.WorkCover = workCover;
            this.PayrollTax = payrollTax;
            this.Rent = rent;

            this.CostCentres = costCentres;
        }

        public DateTime PeriodStart { get; private set; }
        public DateTime PeriodEnd { get; private set; }
        public int ContractorId { get; private set; }
        public string BusinessName { get; private set; }
        public string BusinessABN { get; private set; }

        public decimal GrossWage { get; private set; }
        public decimal CommissionRate { get; private set; }
        public decimal WorkCoverRate { get; private set; }
        public decimal PayrollTaxRate { get; private set; }
        public decimal GSTRate { get; private set; }

        public decimal Super { get; private set; }
        public decimal Commission { get; private set; }
        public decimal WorkCover { get; private set; }
        public decimal PayrollTax { get; private set; }
        public decimal Rent { get; private set; }

        public CostCentres CostCentres { get; private set; }

        /// <summary>
        /// Sums the wage-related amounts only, and Rent stays out, so GST is never charged on rent.
        /// For example, gross 1000, super 110, commission 50, work cover 22.20 and payroll tax
        /// 55.50 give 1237.70.
        /// </summary>
        public decimal SubTotal => this.GrossWage + Super + Commission + WorkCover + PayrollTax;
        public decimal GstAmount => this.SubTotal * this.GSTRate;
        /// <summary>
        /// Rent is added after GST. With a subtotal of 1237.70, GSTRate 0.1 and rent 40, the total
        /// is 1237.70 + 123.77 + 40 = 1401.47.
        /// </summary>
        public decimal TotalCalculated => this.SubTotal + this.GstAmount + Rent;

        public decimal CostExGst => this.SubTotal;

        /// <summary>
        /// Dates and the cost-centre breakdown come from the caller, the amounts from s, and the
        /// three rates from the employer.
        /// </summary>
        private static ContractorBusinessPayrollReport Create(DateTime startDate, DateTime endDate, IPayCosts s, CostCentres costCentres, Contractor employer, decimal gstRate)
        {
            return new ContractorBusinessPayrollReport(startDate, endDate, employer.Id, employer.GetOfficialName(), employer.ABN.ToString(), s.GrossPay, employer.Commission, employer.WorkCover, employer.PayrollTax, gstRate, s.SuperPayable, s.Commission, s.Workcover, s.PayrollTax, s.Rent, costCentres);
        }

        public static ContractorBusinessPayrollReport FromPayslips(YummyWeek week, IEnumerable<PayslipDisplayViewModel> payslips, Contractor employer, decimal gstRate, decimal superRate)
        {
            var costs = CostCentreCost.From(payslips);
            AppendBusinessCosts(costs, employer, superRate, gstRate);

            var costCentres = new CostCentres(costs);

            // The same CostCentres object serves as both the amount source and the breakdown, so
            // totals and breakdown are read from one set of rows, including the appended ones.
            return Create(week.StartDate, week.EndDate, costCentres, costCentres, employer, gstRate);
        }

        public static ContractorBusinessPayrollReport FromPayItems(YummyWeek week, IEnumerable<PayItemFlat> payitems, Contractor employer, decimal gstRate, decimal superRate)
        {
            var costs = CostCentreCost.From(payitems);
            AppendBusinessCosts(costs, employer, superRate, gstRate);

            var costCentres = new CostCentres(costs);

            return Create(week.StartDate, week.EndDate, costCentres, costCentres, employer, gstRate);
        }

        public static ContractorBusinessPayrollReport FromCosts(PayrollCosts costs, Contractor employer, decimal gstRate, decimal superRate)
        {
            IPayCosts payCosts = costs;
            CostCentres allCostCentres = null;

            // When there are no cost-centre rows, totals come straight from the PayrollCosts and
            // the report receives an empty cost-centre breakdown.
            if ((costs.CostCentreCosts != null) && (costs.CostCentreCosts.Count() > 0))
            {
                // Copied into a new list because AppendBusinessCosts adds rows to the list it is
                // given, and this keeps the rows held by costs unchanged.
                var items = new List<CostCentreCost>(costs.CostCentreCosts);
                AppendBusinessCosts(items, employer, superRate, gstRate);
                allCostCentres = new CostCentres(items);
                // From here on, totals come from the rows plus the appended business costs rather
                // than from the PayrollCosts fields.
                payCosts = allCostCentres;
            }

            return Create(costs.FirstDay, costs.LastDay, payCosts, allCostCentres ?? new CostCentres(new List<CostCentreCost>()), employer, gstRate);
        }

        /// <summary>
        /// Adds business-cost rows to costs in place, so the caller's list grows by four or five
        /// rows. It throws when the contractor's options are not set, before anything is added.
        /// Every amount is computed from the rows present on entry, because all reads happen before
        /// the first Add.
        /// </summary>
        public static void AppendBusinessCosts(List<CostCentreCost> costs, Contractor contractor, decimal superRate, decimal gstRate)
        {
            if(!contractor.AreOptionsSet())
            {
                throw new Exception("you've got to set the contractor options first");
            }

            var (wcIgnoresSuper, ptIgnoresSuper) = contractor.GetOptions();

            IPayrollCostSource costCentres = new CostCentres(costs);

            var gross = costCentres.GrossPay;

            // An existing super guarantee row is taken as given. Otherwise super is charged at
            // superRate on ordinary-time earnings and added as a new row; for example, GrossOTE
            // 1000 at 0.11 gives 110.
            var hasSuper = costs.Any(c => c.CostTypeId == (int)PayslipItemTypes.SuperGuarantee);
            decimal super;
            
            if(hasSuper)
            {
                super = costCentres.SuperGuarantee;
            } else
            {
                super = costCentres.GrossOTE * superRate;
            }

            var comm = contractor.Commission * gross;
            decimal wc, pt;

            // With the option off, work cover is charged on gross plus super: rate 0.02 on 1000 +
            // 110 gives 22.20, against 20 when super is ignored. Payroll tax below follows the
            // same rule with its own option.
            if (wcIgnoresSuper == false)
            {
                wc = contractor.WorkCover * (gross + super);
            } 
            else
            {
                wc = contractor.WorkCover * gross;
            }

            if (ptIgnoresSuper == false)
            {
                pt = contractor.PayrollTax * (gross + super);
            }
            else
            {
                pt = contractor.PayrollTax * gross;
            }

            // GST is charged on the whole subtotal of gross and computed business costs; for
            // example, 1237.70 at 0.1 gives 123.77.
            var gst = (gross + super + comm + wc + pt) * gstRate;

            if(!hasSuper)
            {
                costs.Add(CostCentreCost.Basic(120, "Super Guarantee", super));
            }
            
            costs.Add(CostCentreCost.Basic(1051, "Commission", comm));
            costs.Add(CostCentreCost.Basic(1052, "Work cover", wc));
            costs.Add(CostCentreCost.Basic(1053, "Payroll Tax", pt));
            costs.Add(CostCentreCost.Basic(1010, "GST", gst));
        }
    }
}
