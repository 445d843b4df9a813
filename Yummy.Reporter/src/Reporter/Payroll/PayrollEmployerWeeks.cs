/*
 * Defines two report variants, one rendered from an XML template and one from a CSV template, and
 * hands each run request to the shared run helper by format name. The practice method fills a data
 * dictionary in place before rendering. It reads its inputs by key, builds payroll reports for the
 * single employer, and writes one row per report plus column totals back into the same dictionary.
 */
using System.Dynamic;
using Dorrafen.Report;
using Yummy.Contractors;
using Yummy.Central;
using Yummy.Payroll;

namespace Yummy.Reporter.Payroll;

public class PayrollEmployerWeeks : ITalredexEmployerPayslipsReport {

  public const string REPORTNAME_PayrollEmployerWeeksWpf = "PayrollEmployerWeeksWpf";
  public const string REPORTNAME_PayrollEmployerWeeksCsv = "PayrollEmployerWeeksCsv";

  /// <summary>
  /// Each ReportInfo pairs a report name constant with an embedded template resource, and RunReport
  /// chooses between these same constants, so the names, templates and format switch must stay in
  /// step.
  /// </summary>
  public static IEnumerable<ReportInfo> GetReportInfos() {
    var wpf = new ReportInfo.Builder()
      .CsXml(REPORTNAME_PayrollEmployerWeeksWpf)
      .TemplateFileName("Yummy.Reporter.Payroll.Employer.employer_weeks.xml")
      .Build();
    var csv = new ReportInfo.Builder()
      .CsCsv(REPORTNAME_PayrollEmployerWeeksCsv)
      .TemplateFileName("Yummy.Reporter.Payroll.Employer.employer_weeks.csv")
      .Build();
    return [wpf, csv];
  }
  private IReportingService reportingService;
  public PayrollEmployerWeeks(IReportingService reportingService) {
    this.reportingService = reportingService;
  }

  public string ReportName => "Payroll Weeks";

  public string[] Formats => ["wpf", "csv"];

  public Task<Yummy.Types.ResultMessage<Stream>> RunReport(IDictionary<string, object> data, string format) {
    // Matching is case-sensitive, and any format other than "csv" or "wpf" returns a failed result
    // instead of throwing.
    return format switch {
      "csv" => ITalredexEmployerPayslipsReport.run(data, REPORTNAME_PayrollEmployerWeeksCsv, reportingService),
      "wpf" => ITalredexEmployerPayslipsReport.run(data, REPORTNAME_PayrollEmployerWeeksWpf, reportingService),
      _ => Task.FromResult(Yummy.Types.ResultMessage<Stream>.Fail("unsupported format " + format))
    };
  }

  /// <summary>
  /// Each listed key must be present with exactly the cast type: a missing key throws
  /// KeyNotFoundException and a mismatched type throws InvalidCastException.
  /// </summary>
  public async Task practice(string format, Dictionary<string, object> data) {
    var startDate = (DateTime)data["startDate"];
    var endDate = (DateTime)data["endDate"];
    var contractor = (Contractor)data["employer"];
    var org = (Organisation)data["org"];
    var payslips = (IEnumerable<PayslipDisplayViewModel>)data["payslips"];
    var superRate = (decimal)data["superRate"];
    var gstRate = (decimal)data["gstRate"];

    data["EmployerName"] = contractor.GetOfficialName();
    data["endDateString"] = endDate.ToShortDateString();

    // The employer is passed as a one-element collection, so every report here belongs to that one
    // business.
    var businessReports = IBusinessPayrollReport.BuildReports([(Contractor)contractor],
      payslips, gstRate, superRate);
    var rows = new List<dynamic>();
    foreach (var business in businessReports) {
      dynamic dynaResult = new ExpandoObject();
      IPayCosts costs = business.CostCentres;
      // The short date format follows the current culture, so the same period end can print
      // differently on different machines.
      dynaResult.Date = business.PeriodEnd.ToShortDateString() ?? "";
      dynaResult.Gross = costs.GrossPay;
      dynaResult.Tax = costs.Tax;
      dynaResult.Net = costs.NetPay;
      dynaResult.PersonalLeave = costs.PersonalLeave;
      dynaResult.AnnualLeave = costs.AnnualLeave;
      dynaResult.Overtime = costs.StpOvertime;
      dynaResult.Allowances = costs.Allowances;
      dynaResult.Deductions = costs.DeductionsAll;
      dynaResult.Super = costs.SuperPayable;

      rows.Add(dynaResult);
    }
    data["rows"] = rows;

    // Each total sums the same field shown in the rows, across all reports, so it should equal the
    // sum of that column. With no reports, each sum is zero.
    dynamic totals = new ExpandoObject();
    totals.Gross = businessReports.Sum(a => ((IPayCosts)a.CostCentres).GrossPay);
    totals.Tax = businessReports.Sum(a => ((IPayCosts)a.CostCentres).Tax);
    totals.Net = businessReports.Sum(a => ((IPayCosts)a.CostCentres).NetPay);
    totals.PersonalLeave = businessReports.Sum(a => ((IPayCosts)a.CostCentres).PersonalLeave);
    totals.AnnualLeave = businessReports.Sum(a => ((IPayCosts)a.CostCentres).AnnualLeave);
    totals.Overtime = businessReports.Sum(a => ((IPayCosts)a.CostCentres).StpOvertime);
    totals.Allowances = businessReports.Sum(a => ((IPayCosts)a.CostCentres).Allowances);
    totals.Deductions = businessReports.Sum(a => ((IPayCosts)a.CostCentres).DeductionsAll);
    totals.Super = businessReports.Sum(a => ((IPayCosts)a.CostCentres).SuperPayable);
    data["totals"] = totals;
  }
}
