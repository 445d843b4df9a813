/*
 * Writes each payroll output file from shared sample data into a temp folder and checks it. The
 * bank ABA file is checked at fixed columns, the super, STP and pay statistics CSVs line by line,
 * and the payslip and weekly pack PDFs by their header. Each reporter comes from an async Create
 * given the folder and a logger.
 */
using Yummy.Logging;
using Yummy.Payroll;
using Yummy.Payroll.Stp;
using Yummy.Reporter.Payroll;
using Yummy.Types;

namespace Yummy.Reporter.Tests;

public class PayrollFileTests
{
    static readonly string[] CrLf = ["\r\n"];

    [Fact]
    public async Task Aba_file_has_a_header_a_credit_per_payslip_a_balancing_debit_and_totals()
    {
        var employer = Sample.Employer();
        var slips = Sample.Payslips(employer);
        var employees = new[] { Sample.Employee(101, "Ann", "Lee", "062-000", "1234 5678"), Sample.Employee(102, "Bo", "Ray", "083004", "99887766") };
        // Validate returns problem messages, and none are expected for this data.
        Assert.Empty(AbaReporter.Validate(employer, slips, employees));

        var reporter = await AbaReporter.Create(Sample.TempFolder(), new EmptyLogger());
        var path = await reporter.EmployerAbaFile(employer, slips, employees, "A");
        var records = File.ReadAllText(path).Split(CrLf, StringSplitOptions.RemoveEmptyEntries);

        // ABA is a fixed-width format of 120 characters per record.
        Assert.All(records, r => Assert.Equal(120, r.Length));
        // Type 0 is the descriptive record; index range 20..23 holds the bank code and 56..62 the
        // six-digit user ID.
        Assert.Equal("0", records[0][..1]);
        Assert.Equal("CBA", records[0][20..23]);
        Assert.Equal("301500", records[0][56..62]);
        // Ann: net 800 - 120 = 680.00 into 062-000 12345678, from the employer's 062-001
        Assert.Equal("1062-000 12345678 530000068000", records[1][..30]);
        // Range 80..96 holds the trace BSB and account the payment comes from.
        Assert.Equal("062-001 87654321", records[1][80..96]);
        Assert.Equal("130000102000", records[3][18..30]);                 // balancing debit of 1020.00
        // Type 7 is the file total record, with 999-999 in place of a BSB.
        Assert.Equal("7999-999", records[4][..8]);
        Assert.Equal("000000000000001020000000102000", records[4][20..50]); // net 0, credit, debit
        // The count of type 1 records: two credits and the debit.
        Assert.Equal("000003", records[4][74..80]);

        // A five-digit BSB and an account of x for employee 101 give a single message, starting
        // with that employee's ID.
        var bad = AbaReporter.Validate(employer, slips, [Sample.Employee(101, "Ann", "Lee", "06200", "x"), employees[1]]);
        Assert.Single(bad);
        Assert.StartsWith("ID 101", bad[0]);
    }

    [Fact]
    public async Task Super_stp_and_pay_stats_csvs()
    {
        var folder = Sample.TempFolder();
        var super = new EmployeeSuperRecord(101, Sample.WeekEnd, Sample.WeekEnd, Sample.WeekStart, Sample.WeekEnd, 92m, "Ms", "Ann", "Lee", null,
            "F", new DateTime(2001, 3, 7), "123456782", "2 Main St", "Stanthorpe", "QLD", "AU", "4380", "Fund, A", "M1", "USI1", "E7", 7,
            "Berry Labour", "ann@mail.example", "0411000000");
        var superCsv = File.ReadAllLines((await (await SuperReporter.Create(folder, new EmptyLogger())).ContractorSuperCsv([super]))!);
        Assert.Equal(2, superCsv.Length);
        // The date of birth is written dd/MM/yyyy.
        Assert.StartsWith("E7,Berry Labour,101,Ms,Ann,Lee,F,07/03/2001,123456782,", superCsv[1]);
        // The comma in the fund name becomes a space instead of the field being quoted; the period
        // dates are the sample week.
        Assert.Contains(",Fund  A,USI1,M1,06/01/2025,12/01/2025,", superCsv[1]);
        Assert.Contains(",92.00,", superCsv[1]);

        var stp = new Stp2EventPayer { BMSID = "B1", OrgABN = "12345678901", OrgName = "Berry Labour", PayrollTrxID = "T1" };
        stp.EventRecords.Add(new Stp2EventPayee { PayeePayrollID = "101", PayeeFirstName = "Ann", PayeeFamilyName = "Lee",
            PayeeDateOfBirth = new DateTime(2001, 3, 7), PeriodStartDate = Sample.WeekStart, PeriodEndDate = Sample.WeekEnd });
        var stpPath = await (await StpReporter.Create(folder, new EmptyLogger())).StpSpreadsheet(Sample.Employer(), stp);
        var stpCsv = File.ReadAllLines(stpPath!);
        // The file name holds the organisation name without its space, cut to ten characters,
        // followed by a yyMMdd date.
        Assert.EndsWith("STP Payload BerryLabou 250112.csv", stpPath);
        Assert.Equal(5, stpCsv.Length);
        Assert.StartsWith("BMSID,EmployerPeriodW1,", stpCsv[0]);
        // Gross and tax are 0 because the one payee is given no amounts.
        Assert.Equal("Gross:,0,Tax:,0", stpCsv[2]);
        Assert.StartsWith("101,Ann,Lee,,07/03/2001,", stpCsv[4]);

        var stats = EmployeePayStat.StatsByEmployee(Sample.Payslips(Sample.Employer()));
        var statsCsv = File.ReadAllLines((await (await PayStatsReporter.Create(folder, new EmptyLogger())).EmployeeStatsCSV(stats, "stats.csv"))!);
        Assert.Equal("Period start,Period end,Employee Id,Name,Employer,Gross pay,Net pay,Hours,Region,Picking,Weeding,Super guarantee,Tax", statsCsv[0]);
        // Gross 800 is picking 300 plus weeding 500, and net is 800 - 120. Tax shows as -120, and
        // whole amounts are written without decimals.
        Assert.Equal("2025-01-06,2025-01-12,101,Ann Lee,Berry Labour,800,680,30,North Farm,300,500,92,-120", statsCsv[1]);
        Assert.Equal(3, statsCsv.Length);
    }

    [Fact]
    public async Task Pay_stats_gather_wages_without_an_activity_under_other_wage()
    {
        var stat = new EmployeePayStat(101, "Ann Lee", 7, "Berry Labour", null, null, Sample.WeekStart, Sample.WeekEnd, true,
        [
            new EmployeePayItemStat(1, "Hourly wage", 12, "Weeding", "STR", 1, "North Farm", "Granite Belt", 20m, 25m, 500m, 20m),
            new EmployeePayItemStat(1, "Hourly wage", null, null, null, 1, "North Farm", "Granite Belt", 4m, 25m, 100m, 4m),
            new EmployeePayItemStat(100, "Tax", null, null, null, null, null, null, 0m, null, -90m, null),
        ]);
        var csv = File.ReadAllLines((await (await PayStatsReporter.Create(Sample.TempFolder(), new EmptyLogger())).EmployeeStatsCSV([stat], "other.csv"))!);

        // The wage line without an activity goes under Other wage, after the activity columns and
        // before Tax. No super column appears, since no line is super.
        Assert.EndsWith(",Region,Weeding,Other wage,Tax", csv[0]);
        Assert.EndsWith(",North Farm,500,100,-90", csv[1]);
    }

    [Fact]
    public async Task Payslip_pdf_and_weekly_pack()
    {
        var employer = Sample.Employer();
        var slips = Sample.Payslips(employer);
        var reporter = await PayrunReporter.Create(Sample.TempFolder(), new EmptyLogger());

        var payslip = await reporter.Payslip(slips[0], true);
        Assert.StartsWith("%PDF", File.ReadAllText(payslip));

        var farm = Sample.Employer(1, true);
        var paths = await reporter.GenerateWeeklyReports(YummyWeek.FromDate(Sample.WeekStart), [farm, employer], slips, farm,
            0.1m, 0.115m, [Sample.Picking, Sample.Weeding], false);
        Assert.Equal(3, paths.Length);                        // two payslips and Berry Labour's summary
        Assert.All(paths, p => Assert.StartsWith("%PDF", File.ReadAllText(p)));
        // The summary is named by the week's start date and the employer.
        Assert.EndsWith("Payroll 2025-01-06 Berry Labour.pdf", paths[2]);
    }
}
