/*
 * Builds a recruiter's commission report for a pay period, where the commission is the recruiter's
 * rate times the gross pay and GST is charged on that commission. FromPayslips and FromPayItems
 * turn their source into cost-centre lines, add commission and GST lines through
 * AppendBusinessCosts, then read gross and commission back from the resulting CostCentres.
 * FromCosts works from stored PayrollCosts instead and attaches no cost-centre lines.
 */
using Yummy.Types;

namespace Yummy.Payroll;

public class RecruiterPayrollReport : IBusinessPayrollReport
{
    public RecruiterPayrollReport(
    DateTime periodStart,
    DateTime periodEnd,
    int contractorId,
    string businessName,
    string businessABN,
    decimal grossWage,
    decimal commissionRate,
    decimal gstRate,
    decimal commission,
    CostCentres costCentres)
    {
        PeriodStart = periodStart;
        PeriodEnd = periodEnd;
        ContractorId = contractorId;
        BusinessName = businessName;
        BusinessABN = businessABN;
        GrossWage = grossWage;
        CommissionRate = commissionRate;
        GSTRate = gstRate;
        Commission = commission;
        CostCentres = costCentres;
    }


    public DateTime PeriodStart { get; private set; }

    public DateTime PeriodEnd { get; private set; }

    public int ContractorId { get; private set; }

    public string BusinessName { get; private set; }

    public string BusinessABN { get; private set; }

    public decimal GrossWage { get; private set; }

    public decimal CommissionRate { get; private set; }

    public decimal GSTRate { get; private set; }

    public decimal Commission { get; private set; }

    public CostCentres CostCentres { get; private set; }

    /// <summary>
    /// Commission is the whole charge before GST, so the ex-GST cost and subtotal both equal it; a
    /// commission of 100 at a GSTRate of 0.1 gives GstAmount 10 and TotalCalculated 110.
    /// </summary>
    public decimal CostExGst => Commission;

    public decimal SubTotal => Commission;

    public decimal GstAmount => Commission * GSTRate;

    public decimal TotalCalculated => SubTotal + GstAmount;

    /// <summary>
    /// The period runs seven days inclusive, from week.Date to six days later. AppendBusinessCosts
    /// must run before the CostCentres is made so that the commission and GST lines are among the
    /// costs it receives.
    /// </summary>
    public static RecruiterPayrollReport FromPayslips(YummyWeek week, IEnumerable<PayslipDisplayViewModel> payslips, Contractors.Contractor recruiter, decimal gstRate)
    {
        var costs = Financial.CostCentreCost.From(payslips);
        AppendBusinessCosts(costs, recruiter, gstRate);

        var costCentres = new CostCentres(costs);
        var payCosts = (IPayrollCostSource)costCentres;

        return new RecruiterPayrollReport(
            week.Date,
            week.Date.AddDays(6),
            recruiter.Id,
            recruiter.GetOfficialName(),
            recruiter.ABN.ToString(),
            payCosts.GrossPay,
            recruiter.Commission,
            gstRate,
            payCosts.Commission,
            costCentres);
    }

    /// <summary>
    /// Same steps as FromPayslips, with flat pay items as the source of the cost-centre lines.
    /// </summary>
    public static RecruiterPayrollReport FromPayItems(YummyWeek week, IEnumerable<PayItemFlat> payitems, Contractors.Contractor recruiter, decimal gstRate)
    {
        var costs = Financial.CostCentreCost.From(payitems);
        AppendBusinessCosts(costs, recruiter, gstRate);

        var costCentres = new CostCentres(costs);
        var payCosts = (IPayrollCostSource)costCentres;

        return new RecruiterPayrollReport(
            week.Date,
            week.Date.AddDays(6),
            recruiter.Id,
            recruiter.GetOfficialName(),
            recruiter.ABN.ToString(),
            payCosts.GrossPay,
            recruiter.Commission,
            gstRate,
            payCosts.Commission,
            costCentres);
    }

    /// <summary>
    /// Here the GST comes from the stored costs, so the rate is worked back as GST over the
    /// commission; a zero commission gives a rate of 0 to avoid dividing by zero.
    /// </summary>
    public static RecruiterPayrollReport FromCosts(PayrollCosts pcosts, Contractors.Contractor recruiter)
    {
        var payCosts = (IPayCosts)pcosts;

        var grossWage = payCosts.GrossPay;
        // The commission comes from the recruiter's current rate, while GST is taken as stored.
        var commission = recruiter.Commission * grossWage;
        var gst = payCosts.GST;
        // For example, a gross of 1000, a commission rate of 0.1 and GST of 10 give a commission
        // of 100 and a rate of 10 / 100 = 0.1.
        decimal gstRate = commission == 0 ? 0m : gst / commission;

        // The business name falls back to the contractor name when blank.
        return new RecruiterPayrollReport(
            pcosts.FirstDay,
            pcosts.LastDay,
            recruiter.Id,
            string.IsNullOrWhiteSpace(recruiter.BusinessName)
                ? recruiter.ContractorName
                : recruiter.BusinessName,
            recruiter.ABN.ToString(),
            grossWage,
            recruiter.Commission,
            gstRate,
            commission,
            new CostCentres(new List<Financial.CostCentreCost>()));
    }

    /// <summary>
    /// Changes the caller's list in place. Gross pay is read before the two lines are added: a
    /// gross of 2000 at a commission rate of 0.05 gives a commission of 100, and a GST rate of 0.1
    /// gives GST of 10.
    /// </summary>
    public static void AppendBusinessCosts(List<Financial.CostCentreCost> costs, Contractors.Contractor contractor, decimal gstRate)
    {
        var costCentres = new CostCentres(costs);
        var payCosts = (IPayrollCostSource)costCentres;

        var commission = contractor.Commission * payCosts.GrossPay;
        var gst = commission * gstRate;

        costs.Add(Financial.CostCentreCost.Basic(1051, "Commission", commission));
        costs.Add(Financial.CostCentreCost.Basic(1010, "GST", gst));
    }
}
