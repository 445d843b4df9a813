namespace Yummy.Payroll;

using Yummy.Contractors;
using Yummy.Financial;
using Yummy.Types;

/// <summary>
/// Represents the employer's payroll cost of employing its own workers over a period.
/// </summary>
public class InHousePayrollReport : IBusinessPayrollReport
{
    /// <summary>Initialises a new instance of the <see cref="InHousePayrollReport"/> class.</summary>
    public InHousePayrollReport(
        DateTime periodStart,
        DateTime periodEnd,
        int contractorId,
        string businessName,
        string businessABN,
        decimal grossWage,
        decimal paygTax,
        decimal super,
        decimal rent,
        decimal childSupport,
        decimal allowances,
        decimal deductions,
        decimal misc,
        decimal employeeNetPay,
        CostCentres costCentres)
    {
        PeriodStart = periodStart;
        PeriodEnd = periodEnd;
        ContractorId = contractorId;
        BusinessName = businessName;
        BusinessABN = businessABN;
        GrossWage = grossWage;
        PaygTax = paygTax;
        Super = super;
        Rent = rent;
        ChildSupport = childSupport;
        Allowances = allowances;
        Deductions = deductions;
        Misc = misc;
        EmployeeNetPay = employeeNetPay;
        CostCentres = costCentres;
    }

    /// <summary>Gets the period start.</summary>
    public DateTime PeriodStart { get; private set; }

    /// <summary>Gets the period end.</summary>
    public DateTime PeriodEnd { get; private set; }

    /// <summary>Gets the contractor ID of the employer.</summary>
    public int ContractorId { get; private set; }

    /// <summary>Gets the name of the employer.</summary>
    public string BusinessName { get; private set; }

    /// <summary>Gets the ABN of the employer.</summary>
    public string BusinessABN { get; private set; }

    /// <summary>Gets the gross wage — the employer's wage liability before tax.</summary>
    public decimal GrossWage { get; private set; }

    /// <summary>Gets the PAYG tax withheld.</summary>
    public decimal PaygTax { get; private set; }

    /// <summary>Gets the superannuation payable.</summary>
    public decimal Super { get; private set; }

    /// <summary>Gets the rent deduction.</summary>
    public decimal Rent { get; private set; }

    /// <summary>Gets the child support amount.</summary>
    public decimal ChildSupport { get; private set; }

    /// <summary>Gets the tax-free allowances.</summary>
    public decimal Allowances { get; private set; }

    /// <summary>Gets the deductions.</summary>
    public decimal Deductions { get; private set; }

    /// <summary>Gets the miscellaneous amount.</summary>
    public decimal Misc { get; private set; }

    /// <summary>Gets the employee net pay after all deductions.</summary>
    public decimal EmployeeNetPay { get; private set; }

    /// <summary>Gets the cost centres breakdown.</summary>
    public CostCentres CostCentres { get; private set; }

    /// <summary>Gets the sub-total wage cost including superannuation.</summary>
    public decimal SubTotal => this.GrossWage + this.Super;

    /// <summary>Gets the cost excluding GST — all in-house payroll costs are wages, so no GST.</summary>
    public decimal CostExGst => this.SubTotal;

    /// <summary>Creates an <see cref="InHousePayrollReport"/> from resolved payroll data.</summary>
    private static InHousePayrollReport Create(
        DateTime startDate,
        DateTime endDate,
        IPayCosts s,
        CostCentres costCentres,
        Contractor employer)
    {
        // The report's Misc folds in the untracked residue, so amounts outside every named group
        // still appear somewhere.
        return new InHousePayrollReport(
            startDate,
            endDate,
            employer.Id,
            employer.GetOfficialName(),
            employer.ABN.ToString(),
            s.GrossPay,
            s.Tax,
            s.SuperPayable,
            s.Rent,
            s.ChildSupportTotal,
            s.Allowances,
            s.Deductions,
            s.Misc + s.OtherUntracked,
            s.NetPay,
            costCentres);
    }

    /// <summary>
    /// Builds an <see cref="InHousePayrollReport"/> from a collection of payslip view models.
    /// Payroll tax and super (when absent from payslips) are appended to the cost centres
    /// at the employer's payroll tax rate and the given super rate.
    /// </summary>
    public static InHousePayrollReport FromPayslips(
        YummyWeek week,
        IEnumerable<PayslipDisplayViewModel> payslips,
        Contractor employer,
        decimal superRate)
    {
        var ccc = CostCentreCost.From(payslips);
        // Must run before the CostCentres is built so the appended rows are part of it.
        AppendBusinessCosts(ccc, employer, superRate);
        var cc = new CostCentres(ccc);
        // cc is passed as both the totals source and the breakdown, so the report totals include
        // the appended super and payroll tax rows.
        return Create(week.StartDate, week.EndDate, cc, cc, employer);
    }

    /// <summary>
    /// Builds an <see cref="InHousePayrollReport"/> from a collection of lightweight pay-item records.
    /// Business-level costs (payroll tax, super guarantee) are appended from the employer record.
    /// </summary>
    public static InHousePayrollReport FromPayItems(
        YummyWeek week,
        IEnumerable<PayItemFlat> payitems,
        Contractor employer,
        decimal superRate)
    {
        var ccc = CostCentreCost.From(payitems);
        // Same order as FromPayslips: append the business costs first, then wrap the list.
        AppendBusinessCosts(ccc, employer, superRate);
        var cc = new CostCentres(ccc);
        return Create(week.StartDate, week.EndDate, cc, cc, employer);
    }

    /// <summary>
    /// Builds an <see cref="InHousePayrollReport"/> from a pre-assembled <see cref="PayrollCosts"/> object.
    /// If cost-centre costs are present the totals are re-calculated from them,
    /// and the business-level costs are appended.
    /// </summary>
    public static InHousePayrollReport FromCosts(
        PayrollCosts costs,
        Contractor employer,
        decimal superRate)
    {
        IPayCosts s = costs;
        CostCentres? cc = null;

        // With no cost-centre rows, the totals come from costs itself, nothing is appended and cc
        // stays null. The report then receives an empty cost-centre breakdown.
        if (costs.CostCentreCosts != null && costs.CostCentreCosts.Count() > 0)
        {
            // Copying into a new list keeps the appends from altering costs.CostCentreCosts.
            var ccc = new List<CostCentreCost>(costs.CostCentreCosts);
            AppendBusinessCosts(ccc, employer, superRate);
            cc = new CostCentres(ccc);
            s = cc;
        }

        return Create(costs.FirstDay, costs.LastDay, s, cc ?? new CostCentres(new List<CostCentreCost>()), employer);
    }

    /// <summary>
    /// Appends business-level costs (super guarantee and payroll tax) to the cost centre cost list.
    /// Super is only appended when not already present. Payroll tax is appended when greater than zero.
    /// </summary>
    public static void AppendBusinessCosts(List<CostCentreCost> costs, Contractor employer, decimal superRate)
    {
        // Every total here is read before the Add calls below, so the rows appended in this method
        // never count towards super or payroll tax.
        IPayrollCostSource source = new CostCentres(costs);

        decimal grossOte = source.GrossPay;

        // Super guarantee: use actual if already in the payslip, otherwise calculate from OTE
        bool superAlreadyACost = costs.Any(c => c.CostTypeId == (int)PayslipItemTypes.SuperGuarantee);
        // If any super guarantee row already exists, the summed guarantee (guarantee plus
        // super-payable types) is used as it stands. Otherwise it is GrossOTE times superRate,
        // e.g. 2,000.00 at 0.115 gives 230.00. The amount is only used in the branch that appends.
        decimal superGuaranteeAmount = superAlreadyACost
            ? source.SuperGuarantee
            : source.GrossOTE * superRate;

        // Payroll tax is the employer's rate times the GrossPay read before any rows are appended,
        // so neither appended row feeds its own base. For example, a rate of 0.0485 on a gross of
        // 10,000.00 gives 485.00.
        decimal payrollTax = employer.PayrollTax * grossOte;

        // Never appends a second super guarantee row when one exists, so running this twice adds
        // super only once but payroll tax twice.
        if (!superAlreadyACost)
        {
            costs.Add(CostCentreCost.Basic((int)PayslipItemTypes.SuperGuarantee, "Super Guarantee", superGuaranteeAmount));
        }

        // A zero or negative rate adds no payroll tax row. A missing super row is still added,
        // even when its amount is zero.
        if (payrollTax > 0)
        {
            costs.Add(CostCentreCost.Basic((int)PayslipItemTypes.PayrollTax, "Payroll Tax", payrollTax));
        }
    }
}
