/*
 * Runs every payroll report the report machine loads against the sample week of payslips and
 * checks both output formats. Run chooses the report's own RunReport overload, asserts success
 * with the report name and format in the failure text, and decodes the result bytes as UTF-8. The
 * first test checks the shape of all eight reports. The second checks figures traced from the
 * sample payslips, and that an unsupported format fails.
 */
using System.Xml.Linq;
using Dorrafen.Report.Utils;
using Yummy.Logging;
using Yummy.Payroll;
using Yummy.Reporter.Payroll;

namespace Yummy.Reporter.Tests;

public class PayrollReportTests
{
    static async Task<string> Run(ITalredexReport report, string format)
    {
        var employer = Sample.Employer();
        var slips = Sample.Payslips(employer);
        // Employer reports take one employer and the organisation, while the others take the
        // employer as a one-item list. The trailing 0.115 and 0.1 are the super and GST rates, as
        // the dictionary keys in the second test name them.
        var result = report is ITalredexEmployerPayslipsReport e
            ? await e.RunReport(format, employer, Sample.Org(), slips, Sample.WeekStart, Sample.WeekEnd, 0.115m, 0.1m)
            : await ((ITalredexPayslipsReport)report).RunReport(format, slips, Sample.WeekStart, Sample.WeekEnd, [employer], 0.115m, 0.1m);
        Assert.True(result.Success, report.ReportName + " " + format + ": " + result.Message);
        return result.Result.ToUtf8String();
    }

    [Fact]
    public async Task Each_payroll_report_renders_a_flow_document_and_a_csv_with_its_rows()
    {
        var machine = await ReportMachine.Create(new EmptyLogger());
        Assert.Equal(8, machine.Reports.Count());
        foreach (var report in machine.Reports)
        {
            var xaml = XDocument.Parse(await Run(report, "wpf"));
            // Elements are matched by local name, so the XAML namespace does not matter.
            Assert.Equal("FlowDocument", xaml.Root!.Name.LocalName);
            // the header row and at least one data row
            Assert.True(xaml.Descendants().Count(x => x.Name.LocalName == "TableRow") >= 2, report.ReportName);

            var csv = (await Run(report, "csv")).Split('\n', StringSplitOptions.RemoveEmptyEntries);
            Assert.True(csv.Length >= 2, report.ReportName);
        }
    }

    [Fact]
    public async Task Reports_hold_the_payslip_figures()
    {
        var machine = await ReportMachine.Create(new EmptyLogger());
        // Single throws if no report has the exact name, or if more than one does.
        string Csv(string name) => Run(machine.Reports.Single(r => r.ReportName == name), "csv").Result;

        // one line per employee, wages over the one-week period (start to start + 6)
        var weekly = Csv("Weekly Costs").Split('\n', StringSplitOptions.RemoveEmptyEntries);
        // Weeding wages are 500 + 400 = 900 from both employees; picking is employee 101's 300
        // piece rate alone.
        Assert.Contains(weekly, l => l.Contains("\"Weeding\"") && l.Contains(",900"));
        Assert.Contains(weekly, l => l.Contains("\"Picking\"") && l.Contains(",300"));
        Assert.Contains("Ann Lee", Csv("Pay Details"));
        Assert.Contains("Annual Leave", Csv("Pay Entitlements"));
        var stats = Csv("Employee Pay Stats");
        Assert.Contains("101,\"Ann Lee\"", stats);
        // Totals from the sample are: hours 20 + 10 + 16 = 46, gross 500 + 300 + 400 = 1200, tax
        // -120 - 60 = -180, net 1020, and super 92 + 46 = 138.
        Assert.Contains("Total,,,,,,46,1200,-180,1020,138", stats);

        // The dictionary overload reports an unknown format as an unsuccessful result rather than
        // throwing.
        Assert.False((await machine.Reports.First().RunReport(new Dictionary<string, object>
        {
            ["startDate"] = Sample.WeekStart, ["endDate"] = Sample.WeekEnd, ["employer"] = Sample.Employer(), ["org"] = Sample.Org(),
            ["payslips"] = Sample.Payslips(Sample.Employer()), ["superRate"] = 0.115m, ["gstRate"] = 0.1m,
        }, "pdf")).Success);
    }
}
