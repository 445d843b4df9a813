namespace Yummy.Payroll;

using Yummy.Financial;
using Yummy.Types;

/// <summary>
/// Provides pre-formulated totals and cost categories for payroll or costing totals.
/// </summary>
public interface IPayCosts
{
    /// <summary>
    /// Gets the collection of individual costs that can be used to categorise them into groups.
    /// </summary>
    IEnumerable<ICost> GetCosts();

    /// <summary>Gets the gross pay.</summary>
    public decimal GrossPay
    {
        // Covers type ids up to 99 and AllowanceFirst through 156, plus the salary sacrifice
        // total. Math.Round uses banker's rounding by default, so 0.125 becomes 0.12 and 0.135
        // becomes 0.14.
        get => Math.Round(
            this.GetCosts()
            .Where(a => a.CostTypeId <= (int)PayslipItemTypes.MaxGross || (a.CostTypeId >= (int)PayslipItemTypes.AllowanceFirst && a.CostTypeId <= (int)PayslipItemTypes.AllowanceDeductableNonOTEMax))
            .Sum(a => a.Cost) +
            this.SuperSalarySacrifice, 2);
    }

    /// <summary>Gets the gross wages</summary>
    public decimal GrossWages
    {
        // Same as GrossPay but without allowances or salary sacrifice.
        get => Math.Round(
            this.GetCosts()
            .Where(a => a.CostTypeId <= (int)PayslipItemTypes.MaxGross)
            .Sum(a => a.Cost), 2);
    }

    /// <summary>Gets the Ordinary Time Earnings or OTE</summary>
    public decimal GrossOTE
    {
        // Includes every type id below AllowanceTaxLinked except Bonus, so any other row with a
        // lower id counts as ordinary time.
        get => Math.Round(
            this.GetCosts()
            .Where(a => a.CostTypeId < (int)PayslipItemTypes.AllowanceTaxLinked && a.CostTypeId != (int)PayslipItemTypes.Bonus)
            .Sum(a => a.Cost), 2);
    }

    /// <summary>Gets the STP gross.</summary>
    public decimal StpGross
    {
        // Only ids up to 20 count as STP gross, which is narrower than GrossWages at 99.
        get => Math.Round(
            this.GetCosts()
            .Where(a => a.CostTypeId <= (int)PayslipItemTypes.MaxSTPGross)
            .Sum(a => a.Cost), 2);
    }

    /// <summary>Gets the STP overtime.</summary>
    public decimal StpOvertime
    {
        get => Math.Round(
            this.GetCosts()
            .Where(a => a.CostTypeId == (int)PayslipItemTypes.OvertimeHalf || a.CostTypeId == (int)PayslipItemTypes.OvertimeDouble)
            .Sum(a => a.Cost), 2);
    }

    /// <summary>Gets the personal leave.</summary>
    public decimal PersonalLeave
    {
        get => Math.Round(
            this.GetCosts()
            .Where(a => a.CostTypeId == (int)PayslipItemTypes.PersonalLeaveAccrued || a.CostTypeId == (int)PayslipItemTypes.PersonalLeaveTaken)
            .Sum(a => a.Cost), 2);
    }

    /// <summary>Gets the annual leave.</summary>
    public decimal AnnualLeave
    {
        get => Math.Round(
            this.GetCosts()
            .Where(a => a.CostTypeId == (int)PayslipItemTypes.AnnualLeaveAccrued || a.CostTypeId == (int)PayslipItemTypes.AnnualLeaveTaken)
            .Sum(a => a.Cost), 2);
    }

    /// <summary>Gets the STP paid leave type o.</summary>
    public decimal StpPaidLeaveTypeO
    {
        get => Math.Round(
            this.GetCosts()
            .Where(
                a => a.CostTypeId == (int)PayslipItemTypes.AnnualLeaveAccrued ||
                    a.CostTypeId == (int)PayslipItemTypes.AnnualLeaveLoading ||
                    a.CostTypeId == (int)PayslipItemTypes.PersonalLeaveAccrued ||
                    a.CostTypeId == (int)PayslipItemTypes.ToilOte)
            .Sum(a => a.Cost), 2);
    }

    /// <summary>Gets the STP paid leave type c.</summary>
    public decimal StpPaidLeaveTypeC
    {
        get => Math.Round(
            this.GetCosts()
            .Where(a => a.CostTypeId == (int)PayslipItemTypes.AnnualLeaveTaken || a.CostTypeId == (int)PayslipItemTypes.PersonalLeaveTaken)
            .Sum(a => a.Cost), 2);
    }

    /// <summary>Gets the STP paid leave type W.</summary>
    public decimal StpPaidLeaveTypeW
    {
        get => Math.Round(
            this.GetCosts()
            .Where(a => a.CostTypeId == (int)PayslipItemTypes.LongServiceLeaveTaken)
            .Sum(a => a.Cost), 2);
    }

    /// <summary>Gets the STP paid leave type u.</summary>
    public decimal StpPaidLeaveTypeU
    {
        get => Math.Round(
            this.GetCosts()
            .Where(a => a.CostTypeId == (int)PayslipItemTypes.UnpaidLeaveTaken)
            .Sum(a => a.Cost), 2);
    }

    /// <summary>Gets the STP paid leave type p.</summary>
    public decimal StpPaidLeaveTypeP
    {
        get => Math.Round(
            this.GetCosts()
            .Where(a => a.CostTypeId == (int)PayslipItemTypes.ParentalLeaveTaken)
            .Sum(a => a.Cost), 2);
    }

    /// <summary>Gets the STP paid leave type a.</summary>
    public decimal StpPaidLeaveTypeA
    {
        get => Math.Round(
            this.GetCosts()
            .Where(a => a.CostTypeId == (int)PayslipItemTypes.ParentalLeavePartialTaken)
            .Sum(a => a.Cost), 2);
    }

    /// <summary>Gets the STP allowance type KN.</summary>
    public decimal StpAllowanceTypeKN
    {
        get => Math.Round(
            this.GetCosts()
            .Where(a => a.CostTypeId == (int)PayslipItemTypes.AllowanceLeadingHand || a.CostTypeId == (int)PayslipItemTypes.AllowanceWetWeather || a.CostTypeId == (int)PayslipItemTypes.AllowanceFirstAid)
            .Sum(a => a.Cost), 2);
    }

    /// <summary>
    /// Gets STP allowance type groupings — each with an ATO category code and type code — and their
    /// summed amounts. Used for STP reporting which requires allowances to be split by ATO category.
    /// </summary>
    /// <returns>An enumerable of (Category, Code, Amount) tuples ready for STP reporting.</returns>
    public IEnumerable<(string Category, string Code, decimal Amount)> GetStpAllowances()
    {
        // Each item type should appear in exactly one entry. GroupBy picks the first entry that
        // contains a type, so a type listed twice always reports under the earlier code. "OD"
        // appears several times, split by its second code.
        var allowanceCodes = new (string, string, PayslipItemTypes[])[]
        {
            ("KN", "", [ PayslipItemTypes.AllowanceLeadingHand, PayslipItemTypes.AllowanceWetWeather, PayslipItemTypes.AllowanceFirstAid ]),
            ("CD", "", [ PayslipItemTypes.AllowanceDeductableNonOTEMin ]),
            ("LD", "", [ PayslipItemTypes.AllowanceLaundry ]),
            ("MD", "", [ PayslipItemTypes.AllowanceMeals ]),
            ("TD", "", [ PayslipItemTypes.AllowanceTools ]),
            ("QN", "", [ PayslipItemTypes.AllowanceQualification ]),
            ("AD", "", [ PayslipItemTypes.AllowanceAwardTransport ]),
            ("RD", "", [ PayslipItemTypes.AllowanceTravel ]),
            ("OD", "G1", [ PayslipItemTypes.AllowanceOtherGeneral ]),
            ("OD", "H1", [ PayslipItemTypes.AllowanceOtherHomeOffice ]),
            ("OD", "ND", [ PayslipItemTypes.AllowanceOtherNonDeductible ]),
            ("OD", "T1", [ PayslipItemTypes.AllowanceOtherTransport ]),
            ("OD", "U1", [ PayslipItemTypes.AllowanceOtherUniform ]),
            ("OD", "V1", [ PayslipItemTypes.AllowanceOtherPrivateVehicle ])
        };

        // This is a lazy query, so it is re-flattened for every cost row it is tested against.
        var pitIds = allowanceCodes.SelectMany(a => a.Item3).Cast<int>();

        return this.GetCosts()
            .Where(a => pitIds.Contains(a.CostTypeId))
            .GroupBy(a =>
            {
                // First cannot fail here, because the Where above only lets through ids that
                // appear in the table.
                var c = allowanceCodes.First(c => c.Item3.Cast<int>().Contains(a.CostTypeId));
                return (c.Item1, c.Item2, c.Item3);
            })
            .Select(g => (g.Key.Item1, g.Key.Item2, g.Sum(x => x.Cost)))
            .ToList();
    }

    /// <summary>Gets the super guarantee.</summary>
    public decimal SuperGuarantee
    {
        // Not rounded, unlike the gross totals. Rows of both the guarantee type and the
        // super-payable type are summed.
        get => this.GetCosts()
            .Where(a => a.CostTypeId == (int)PayslipItemTypes.SuperGuarantee || a.CostTypeId == (int)PayslipItemTypes.SuperPayable)
            .Sum(a => a.Cost);
    }

    /// <summary>Gets the super salary sacrifice.</summary>
    public decimal SuperSalarySacrifice
    {
        get => this.GetCosts()
            .Where(a => a.CostTypeId == (int)PayslipItemTypes.SuperSalarySacrifice)
            .Sum(a => a.Cost);
    }

    /// <summary>Gets the super employer contribution.</summary>
    public decimal SuperEmployerContribution
    {
        get => this.GetCosts()
            .Where(a => a.CostTypeId == (int)PayslipItemTypes.SuperEmployerContribution)
            .Sum(a => a.Cost);
    }

    /// <summary>Gets the super payable — guarantee less salary sacrifice plus employer extra contribution.</summary>
    public decimal SuperPayable => (this.SuperGuarantee - this.SuperSalarySacrifice) + this.SuperEmployerContribution;

    /// <summary>Gets the PAYG tax withheld.</summary>
    public decimal Tax
    {
        // Summed with the stored sign, so the sign of the tax total follows how the rows were
        // entered.
        get => this.GetCosts()
            .Where(a => a.CostTypeId == (int)PayslipItemTypes.PAYGWitholding)
            .Sum(a => a.Cost);
    }

    /// <summary>Gets the rent deduction.</summary>
    public decimal Rent
    {
        get => this.GetCosts()
            .Where(a => a.CostTypeId == (int)PayslipItemTypes.Rent)
            .Sum(a => a.Cost);
    }

    /// <summary>Gets the child support deduction.</summary>
    public decimal ChildSupportDeduction
    {
        get => this.GetCosts()
            .Where(a => a.CostTypeId == (int)PayslipItemTypes.ChildSupportDeduction)
            .Sum(a => a.Cost);
    }

    /// <summary>Gets the child support garnishee.</summary>
    public decimal ChildSupportGarnishee
    {
        get => this.GetCosts()
            .Where(a => a.CostTypeId == (int)PayslipItemTypes.ChildSupportGarnishee)
            .Sum(a => a.Cost);
    }

    /// <summary>Gets the total child support deducted.</summary>
    public decimal ChildSupportTotal
    {
        // Adds the deduction, garnishee and generic child support types together.
        // ChildSupportDeduction and ChildSupportGarnishee each give one part on their own.
        get => this.GetCosts()
            .Where(
                a => a.CostTypeId == (int)PayslipItemTypes.ChildSupportDeduction ||
                     a.CostTypeId == (int)PayslipItemTypes.ChildSupportGarnishee ||
                     a.CostTypeId == (int)PayslipItemTypes.ChildSupport)
            .Sum(a => a.Cost);
    }

    /// <summary>Gets the miscellaneous amount</summary>
    public decimal Misc
    {
        get => this.GetCosts()
            .Where(a => a.CostTypeId == (int)PayslipItemTypes.Misc)
            .Sum(a => a.Cost);
    }

    /// <summary>
    /// Gets the residue amount that is currently untracked/misclassified.
    /// </summary>
    public decimal OtherUntracked
    {
        // The residue is every row with an id above SuperGuarantee, less Misc, Deductions,
        // Allowances, Rent and ChildSupportTotal. For example, 300 above that id, with 100 in Misc
        // and 150 in Deductions, leaves 50.
        get => Math.Round(
            this.GetCosts()
                .Where(a => a.CostTypeId > (int)PayslipItemTypes.SuperGuarantee)
                .Sum(b => b.Cost) - this.Misc - this.Deductions - this.Allowances - this.Rent - this.ChildSupportTotal, 2);
    }

    /// <summary>Gets the allowances.</summary>
    public decimal Allowances
    {
        // Both range ends are inclusive.
        get => this.GetCosts()
            .Where(
                a => a.CostTypeId >= (int)PayslipItemTypes.AllowanceFirst &&
                     a.CostTypeId <= (int)PayslipItemTypes.AllowanceLast)
            .Sum(a => a.Cost);
    }

    /// <summary>Gets the pre-tax deductions.</summary>
    public decimal Deductions
    {
        get => this.GetCosts()
            .Where(
                a => a.CostTypeId >= (int)PayslipItemTypes.DeductionFirst &&
                     a.CostTypeId <= (int)PayslipItemTypes.DeductionLast)
            .Sum(a => a.Cost);
    }

    /// <summary>Gets all deduction-range pay items including misc and child support.</summary>
    public decimal DeductionsAll
    {
        // Covers FirstStructural through LastStructural inclusive, which is wider than Deductions.
        get => this.GetCosts()
            .Where(
                a => a.CostTypeId >= (int)PayslipItemTypes.FirstStructural &&
                     a.CostTypeId <= (int)PayslipItemTypes.LastStructural)
            .Sum(a => a.Cost);
    }

    /// <summary>Gets the net pay after all deductions and allowances but excluding any super payables.</summary>
    public decimal NetPay
    {
        // Sums every id below 999 with its stored sign, then subtracts the super guarantee and the
        // employer contribution. Salary sacrifice stays in.
        get => this.GetCosts()
            .Where(a => a.CostTypeId < (int)PayslipItemTypes.MaxPayId)
            .Sum(a => a.Cost) - this.SuperGuarantee - this.SuperEmployerContribution;
    }

    /// <summary>Gets the GST component — cost type 1010.</summary>
    public decimal GST
    {
        get => this.GetCosts()
            .Where(a => a.CostTypeId == (int)PayslipItemTypes.GST)
            .Sum(a => a.Cost);
    }

    /// <summary>Gets the commission cost — cost type 1051.</summary>
    public decimal Commission
    {
        get => this.GetCosts()
            .Where(a => a.CostTypeId == (int)PayslipItemTypes.Commission)
            .Sum(a => a.Cost);
    }

    /// <summary>Gets the workcover cost — cost type 1052.</summary>
    public decimal Workcover
    {
        get => this.GetCosts()
            .Where(a => a.CostTypeId == (int)PayslipItemTypes.Workcover)
            .Sum(a => a.Cost);
    }

    /// <summary>Gets the payroll tax cost — cost type 1053.</summary>
    public decimal PayrollTax
    {
        get => this.GetCosts()
            .Where(a => a.CostTypeId == (int)PayslipItemTypes.PayrollTax)
            .Sum(a => a.Cost);
    }
}
