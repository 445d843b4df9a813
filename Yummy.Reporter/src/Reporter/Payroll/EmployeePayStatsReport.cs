/*
 * Builds an employee pay-stats report in a WPF or CSV template from selected payslips. RunReport
 * maps the requested format to one of the two registered template names. practice fills the shared
 * data dictionary in place: it adds a formatted end date, one dynamic row per employee from
 * EmployeePayStat.StatsByEmployee, and a totals object. It reads endDate and payslips from that
 * dictionary, so both must be set before it runs.
 */
using System.Dynamic;
using Dorrafen.Report;
using Yummy.Payroll;
using Yummy.Types;

namespace Yummy.Reporter.Payroll;

/// <summary>
/// One line per employee over the selected payslips: hours, gross, tax, net and super, with the
/// region the employee worked most hours in.
/// </summary>
public class EmployeePayStatsReport : ITalredexPayslipsReport
{
    public const string REPORTNAME_EmployeePayStatsReportWpf = "EmployeePayStatsReportWpf";
    public const string REPORTNAME_EmployeePayStatsReportCsv = "EmployeePayStatsReportCsv";

    /// <summary>
    /// Describes both templates, keyed by the same name constants that RunReport passes on.
    /// </summary>
    public static IEnumerable<ReportInfo> GetReportInfos()
    {
        var wpf = new ReportInfo.Builder()
            .CsXml(REPORTNAME_EmployeePayStatsReportWpf)
            .TemplateFileName("Yummy.Reporter.Payroll.Payslips.employee_pay_stats.xml")
            .Build();
        var csv = new ReportInfo.Builder()
            .CsCsv(REPORTNAME_EmployeePayStatsReportCsv)
            .TemplateFileName("Yummy.Reporter.Payroll.Payslips.employee_pay_stats.csv")
            .Build();
        return [wpf, csv];
    }

    private readonly IReportingService reportingService;

    public EmployeePayStatsReport(IReportingService reportingService)
    {
        this.reportingService = reportingService;
    }

    public string ReportName => "Employee Pay Stats";

    public string[] Formats => ["wpf", "csv"];

    /// <summary>
    /// An unknown format returns a failed ResultMessage rather than throwing.
    /// </summary>
    public Task<ResultMessage<Stream>> RunReport(IDictionary<string, object> data, string format) => format switch
    {
        "csv" => ITalredexPayslipsReport.run(data, REPORTNAME_EmployeePayStatsReportCsv, reportingService),
        "wpf" => ITalredexPayslipsReport.run(data, REPORTNAME_EmployeePayStatsReportWpf, reportingService),
        _ => Task.FromResult(ResultMessage<Stream>.Fail("unsupported format " + format))
    };

    public async Task practice(string format, Dictionary<string, object> data)
    {
        // The direct casts throw if either key is missing or holds another type.
        var endDate = (DateTime)data["endDate"];
        var payslips = (IEnumerable<PayslipDisplayViewModel>)data["payslips"];
        data["endDateString"] = endDate.ToShortDateString();

        // Sorts by employer name, then employee id, so each employer's staff appear together.
        var stats = EmployeePayStat.StatsByEmployee(payslips)
            .OrderBy(a => a.EmployerName)
            .ThenBy(a => a.EmployeeId)
            .ToList();

        var rows = new List<dynamic>();
        foreach (var stat in stats)
        {
            dynamic row = new ExpandoObject();
            row.EmployeeId = stat.EmployeeId;
            row.EmployeeName = stat.EmployeeName;
            row.EmployerName = stat.EmployerName;
            row.PayPeriodStart = stat.PayPeriodStart.ToShortDateString();
            row.PayPeriodEnd = stat.PayPeriodEnd.ToShortDateString();
            row.Region = stat.Region;
            // Null hours become 0 here and in totals.Hours, so the total always equals the sum of
            // the rows.
            row.Hours = stat.HoursWorked ?? 0;
            row.Gross = stat.GrossPayAmount;
            row.Tax = stat.TaxAmount;
            row.Net = stat.NetPayAmount;
            row.Super = stat.SuperPayableAmount;
            rows.Add(row);
        }
        data["rows"] = rows;

        dynamic totals = new ExpandoObject();
        totals.Hours = stats.Sum(a => a.HoursWorked ?? 0);
        totals.Gross = stats.Sum(a => a.GrossPayAmount);
        totals.Tax = stats.Sum(a => a.TaxAmount);
        totals.Net = stats.Sum(a => a.NetPayAmount);
        totals.Super = stats.Sum(a => a.SuperPayableAmount);
        // The count of stat lines, one per employee after grouping.
        totals.EmployeeCount = stats.Count;
        data["totals"] = totals;
    }
}
