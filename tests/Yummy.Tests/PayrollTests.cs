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

        Assert.Equal(1050m, slip.GrossPayAmount);
        Assert.Equal(-200m, slip.TaxAmount);
        Assert.Equal(115m, slip.SuperPayableAmount);
        Assert.Equal(750m, slip.NetPayAmount);
        Assert.Equal(1000m, costs.GrossOTE);
        Assert.Equal(50m, costs.Allowances);
        Assert.Equal(-20m, costs.Deductions);
        Assert.Equal(-100m, costs.DeductionsAll);
    }

    [Fact]
    public void Salary_sacrifice_counts_in_gross_but_not_in_super_payable()
    {
        IPayCosts costs = Slip(
            Item(PayslipItemTypes.HourlyWage, 1000m),
            Item(PayslipItemTypes.SuperGuarantee, 100m),
            Item(PayslipItemTypes.SuperSalarySacrifice, 40m),
            Item(PayslipItemTypes.SuperEmployerContribution, 10m));

        Assert.Equal(1040m, costs.GrossPay);
        Assert.Equal(70m, costs.SuperPayable);
        Assert.Equal(1040m, costs.NetPay);
    }

    [Fact]
    public void Empty_payslip_totals_are_zero()
    {
        var slip = Slip(null!);

        Assert.Equal(0m, slip.GrossPayAmount);
        Assert.Equal(0m, slip.NetPayAmount);
    }

    [Fact]
    public void A_payslip_saved_without_items_decodes_from_protobuf_with_zero_totals()
    {
        var protobuf = Yummy.Serialisation.Utils.GetSerializer(Yummy.Serialisation.SerializationMethod.Protobuf);

        var back = protobuf.Deserialize<Payslip>(protobuf.Serialize(Slip()));

        Assert.Equal(0m, back.GrossPayAmount);
    }

    [Fact]
    public void Entitlement_rows_split_accruals_into_accrued_and_taken_and_take_the_balance_from_the_total()
    {
        PayeeAccrual[] accruals = [new(1, 7, 1, 3m), new(1, 7, 1, -2m), new(1, 7, 1, 1.5m), new(1, 7, 2, 4m)];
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

        Assert.Equal(80m, ytd.Commission);
        Assert.Equal(weeks.Sum(a => a.TotalCalculated), ytd.Total);
    }
}
