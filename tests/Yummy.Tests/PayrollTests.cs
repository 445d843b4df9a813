/*
 * Checks the totals a payslip computes from its items and the business reports built on them. Slip
 * makes a payslip with fixed header values and the given items; Item sets only the item type and
 * amount, signed as the totals expect, with taxes and deductions negative. The tests show which
 * item types count toward gross, ordinary-time earnings, super, deductions and net, including
 * empty and null item lists and a protobuf round trip. The report tests check commission, GST and
 * cost allocation figures for contractors and recruiters, and that combining weeks leaves the
 * inputs unchanged.
 */
using Yummy.Payroll;
using Yummy.Types;

namespace Yummy.Tests;

public class PayrollTests
{
    static PayslipItem Item(PayslipItemTypes type, decimal amount) =>
        new(0, 1, (int)type, null, null, null, null, amount, null);

    static Payslip Slip(params PayslipItem[] items) =>
        new(1, DateTime.Today, 7, 1, null, false, DateTime.Today.AddDays(-7), DateTime.Today, DateTime.Today,
            null, null, null, null, null, null, null, items);

    [Fact]
    public void Payslip_totals_add_up_its_items()
    {
        var slip = Slip(
            Item(PayslipItemTypes.HourlyWage, 1000m),
            Item(PayslipItemTypes.AllowanceCar, 50m),
            Item(PayslipItemTypes.Tax, -200m),
            Item(PayslipItemTypes.SuperGuarantee, 115m),
            Item(PayslipItemTypes.Rent, -80m),
            Item(PayslipItemTypes.Deduction, -20m));
        IPayCosts costs = slip;

        // Gross 1050 is the 1000 wage plus the 50 car allowance; net 750 is 1050 less 200 tax, 80
        // rent and 20 deduction, with the 115 super outside net.
        Assert.Equal(1050m, slip.GrossPayAmount);
        Assert.Equal(-200m, slip.TaxAmount);
        Assert.Equal(115m, slip.SuperPayableAmount);
        Assert.Equal(750m, slip.NetPayAmount);
        // GrossOTE counts only the 1000 wage, not the allowance; Deductions holds the plain
        // deduction only, while DeductionsAll also takes the rent, −80 + −20 = −100.
        Assert.Equal(1000m, costs.GrossOTE);
        Assert.Equal(50m, costs.Allowances);
        Assert.Equal(-20m, costs.Deductions);
        Assert.Equal(-100m, costs.DeductionsAll);
    }

    [Fact]
    public void A_bonus_is_not_ordinary_time_earnings()
    {
        Assert.False(PayslipItemType.IsOTE((int)PayslipItemTypes.Bonus));
        Assert.True(PayslipItemType.IsOTE((int)PayslipItemTypes.HourlyWage));
        // With a 200 bonus added, GrossOTE stays at the 1000 wage.
        Assert.Equal(1000m, ((IPayCosts)Slip(Item(PayslipItemTypes.HourlyWage, 1000m), Item(PayslipItemTypes.Bonus, 200m))).GrossOTE);
    }

    [Fact]
    public void Salary_sacrifice_counts_in_gross_but_not_in_super_payable()
    {
        IPayCosts costs = Slip(
            Item(PayslipItemTypes.HourlyWage, 1000m),
            Item(PayslipItemTypes.SuperGuarantee, 100m),
            Item(PayslipItemTypes.SuperSalarySacrifice, 40m),
            Item(PayslipItemTypes.SuperEmployerContribution, 10m));

        // Gross 1040 is the 1000 wage plus the 40 sacrificed; super payable 70 matches 100
        // guarantee plus 10 employer contribution less the 40; net equals gross as nothing is
        // taken off.
        Assert.Equal(1040m, costs.GrossPay);
        Assert.Equal(70m, costs.SuperPayable);
        Assert.Equal(1040m, costs.NetPay);
    }

    [Fact]
    public void Empty_payslip_totals_are_zero()
    {
        // Passing null to a params parameter hands over a null array, so the totals must cope with
        // no item list at all.
        var slip = Slip(null!);

        Assert.Equal(0m, slip.GrossPayAmount);
        Assert.Equal(0m, slip.NetPayAmount);
    }

    [Fact]
    public void A_payslip_saved_without_items_decodes_from_protobuf_with_zero_totals()
    {
        var protobuf = Yummy.Serialisation.Utils.GetSerializer(Yummy.Serialisation.SerializationMethod.Protobuf);

        // Slip() has an empty item list; after the protobuf round trip its totals are still
        // expected to read zero.
        var back = protobuf.Deserialize<Payslip>(protobuf.Serialize(Slip()));

        Assert.Equal(0m, back.GrossPayAmount);
    }

    [Fact]
    public void Entitlement_rows_split_accruals_into_accrued_and_taken_and_take_the_balance_from_the_total()
    {
        PayeeAccrual[] accruals = [new(1, 7, 1, 3m), new(1, 7, 1, -2m), new(1, 7, 1, 1.5m), new(1, 7, 2, 4m)];
        // Of the type 1 accruals 3, −2 and 1.5, the positives give accrued 4.5 and the negative
        // gives taken −2; the balance is the 10 from the totals list, not their sum of 2.5, and
        // only one row is expected.
        var row = Assert.Single(PayeeEntitlementDisplay.From(accruals, [new PayeeAccrual(1, 7, 1, 10m)]));
        Assert.Equal(("Annual Leave", 10m, 4.5m, -2m), (row.Description, row.Balance, row.Accrued, row.Taken));
    }

    [Fact]
    public void Contractor_year_to_date_sums_each_weeks_commission()
    {
        var contractor = new Yummy.Contractors.Contractor(7, "Berry Labour", null, 0.05m, 0.02m, false, null,
            "Jo Boss", "0400000000", 12345678901, "Berry Labour Pty Ltd", "1 Farm Rd", "Stanthorpe", "QLD", 4380, "0746000000",
            "pay@berry.example", "CBA", 301500m, 62001m, "87654321", null, null, false, false, true, null, null, true, null,
            "Berry Labour", false, null);
        var week = YummyWeek.FromDate(new DateTime(2025, 1, 6));
        var weeks = new List<ContractorPayrollReport>
        {
            ContractorPayrollReport.FromPayslips(week, [Slip(Item(PayslipItemTypes.HourlyWage, 1000m))], contractor, 0.1m),
            ContractorPayrollReport.FromPayslips(week.GetNextWeek(), [Slip(Item(PayslipItemTypes.HourlyWage, 600m))], contractor, 0.1m),
        };

        var ytd = new ZensaRix.Financial.ContractorYTDReportVM(weeks);

        // (1000 + 600) at the contractor's 0.05 gives the 80 commission summed over the two weeks.
        Assert.Equal(80m, ytd.Commission);
        Assert.Equal(weeks.Sum(a => a.TotalCalculated), ytd.Total);
    }

    [Fact]
    public void Reports_from_stored_costs_charge_recruiter_gst_on_the_commission_and_keep_a_breakdown()
    {
        var employer = new Yummy.Contractors.Contractor(7, "Berry Labour", null, 0.05m, 0.02m, false, null,
            "Jo Boss", "0400000000", 12345678901, "Berry Labour Pty Ltd", "1 Farm Rd", "Stanthorpe", "QLD", 4380, "0746000000",
            "pay@berry.example", "CBA", 301500m, 62001m, "87654321", null, null, false, false, true, null, null, true, null,
            "Berry Labour", false, null);
        // 1000 gross at 5% commission is 50, and the stored GST of 5 is 10% of that
        Yummy.Financial.BasicCost[] stored = [new("Wages", (int)PayslipItemTypes.HourlyWage, 1, "STRW", 1000m), new("GST", (int)PayslipItemTypes.GST, 1, "STRW", 5m)];
        PayrollCosts Costs(string type) => new(type, 7, DateTime.Today.AddDays(-6), DateTime.Today, stored, null);

        // The recruiter total 55 is the 50 commission plus the stored GST of 5.
        var recruiter = (RecruiterPayrollReport)PayrollCosts.ToBusinessReport(Costs(PayrollCosts.ReportTypeRecruiter), employer, 0.1m, 0.115m);

        Assert.Equal((0.1m, 5m, 55m), (recruiter.GSTRate, recruiter.GstAmount, recruiter.TotalCalculated));
        foreach (var type in new[] { PayrollCosts.ReportTypeInHouse, PayrollCosts.ReportTypeRecruiter, PayrollCosts.ReportTypeContractor })
            Assert.Empty(PayrollCosts.ToBusinessReport(Costs(type), employer, 0.1m, 0.115m).CostCentres.GetAllocations());
    }

    [Fact]
    public void Combining_two_weeks_leaves_each_weeks_own_costs_as_they_were()
    {
        PayrollCosts Week(DateTime first) => new(PayrollCosts.ReportTypeInHouse, 7, first, first.AddDays(6), [new Yummy.Financial.BasicCost("Wages", (int)PayslipItemTypes.HourlyWage, 1, "STRW", 100m)], []);
        var first = Week(DateTime.Today.AddDays(-13));

        // Two weeks of 100 combine into one record of 200, while the first week's own cost stays
        // at 100.
        var combined = Assert.Single(PayrollCosts.Combine([first, Week(DateTime.Today.AddDays(-6))]));

        Assert.Equal(200m, Assert.Single(combined.Costs).Cost);
        Assert.Equal(100m, Assert.Single(first.Costs).Cost);
    }

    [Fact]
    public void Cost_allocation_spreads_on_costs_when_no_line_takes_super()
    {
        var costs = new CostCentres([
            Yummy.Financial.CostCentreCost.Basic((int)PayslipItemTypes.HourlyWage, "Hourly", 0m),
            Yummy.Financial.CostCentreCost.Basic((int)PayslipItemTypes.OvertimeWage, "Overtime", 400m),
            Yummy.Financial.CostCentreCost.Basic(1051, "Commission", 40m)]);

        var allocations = costs.GetAllocations().ToArray();

        // Three cost lines give two allocations; neither carries super, and only the second
        // carries the 40 commission.
        Assert.Equal([(0m, 0m), (0m, 40m)], allocations.Select(a => (a.Super, a.Commission)));
    }
}
