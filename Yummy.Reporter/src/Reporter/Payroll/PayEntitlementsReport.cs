/*
 * Registers and runs a pay-entitlements report in WPF and CSV forms, using the same structure as
 * the daily pay-details report. GetReportInfos pairs each report-name constant with a template,
 * and RunReport sends the format's name through ITalredexPayslipsReport.run. practice fills the
 * shared data dictionary with endDateString and one row per entitlement of each payslip. It writes
 * these rows twice: as a raw "rows" list and as a text-formatted "Items" list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dorrafen.Report;
using Yummy.Payroll;
using Yummy.Types;

#pragma warning disable CS8618
#pragma warning disable CS1591
namespace Yummy.Reporter.Payroll
{
  public class PayEntitlementsReport : ITalredexPayslipsReport
  {
    public const string REPORTNAME_PayEntitlementsReportWpf = "PayEntitlementsReportWpf";
    public const string REPORTNAME_PayEntitlementsReportCsv = "PayEntitlementsReportCsv";

    public static IEnumerable<Dorrafen.Report.ReportInfo> GetReportInfos()
    {
      var reportInfoWpf = new ReportInfo.Builder()
        .CsXml(REPORTNAME_PayEntitlementsReportWpf)
        .TemplateFileName("Yummy.Reporter.Payroll.Payslips.pay_entitlements.xml")
        .Build();

      var reportInfoCsv = new ReportInfo.Builder()
        .CsCsv(REPORTNAME_PayEntitlementsReportCsv)
        .TemplateFileName("Yummy.Reporter.Payroll.Payslips.pay_entitlements.csv")
        .Build();
      return [reportInfoWpf, reportInfoCsv];
    }

    private IReportingService reportingService;
    public PayEntitlementsReport(IReportingService reportingService)
    {
      this.reportingService = reportingService;
    }

    public string ReportName => "Pay Entitlements";

    public string[] Formats => ["wpf", "csv"];

    /// <summary>
    /// Unknown or differently cased formats return a failed ResultMessage instead of throwing.
    /// </summary>
    public Task<ResultMessage<Stream>> RunReport(IDictionary<string, object?> data, string format)
    {
      return format switch
      {
        "csv" => ITalredexPayslipsReport.run(data, REPORTNAME_PayEntitlementsReportCsv, reportingService),
        "wpf" => ITalredexPayslipsReport.run(data, REPORTNAME_PayEntitlementsReportWpf, reportingService),
        _ => Task.FromResult(ResultMessage<Stream>.Fail("unsupported format " + format))
      };
    }

    public async Task practice(
    string format,
    Dictionary<string, object> data)
    {
      // A missing key or a value of the wrong type throws here, before any key is written back.
      var startDate = (DateTime)data["startDate"]!;
      var endDate = (DateTime)data["endDate"]!;
      var viewModels = (IEnumerable<PayslipDisplayViewModel>)data["payslips"]!;
      data["endDateString"] = endDate.ToShortDateString();

      // Sorting whole payslips by employer and then employee id keeps each payslip's entitlements
      // together and in their own order. ToList lets both loops below walk the same sorted list
      // without sorting again.
      var orderedModels = viewModels
        .OrderBy(a => a.EmployerName)
        .ThenBy(a => a.EmployeeId)
        .ToList();

      var rows = new List<object>();
      foreach (var model in orderedModels)
      {
        // A payslip with no entitlements adds no row, so that employee appears in neither list.
        foreach (var item in model.Entitlements)
        {
          var pay = new Dictionary<string, object?>
          {
            ["EmployeeId"] = model.EmployeeId,
            ["EmployeeName"] = model.EmployeeName,
            ["PayPeriodEnd"] = model.PayPeriodEnd,
            ["Description"] = item.Description,
            ["Accrued"] = item.Accrued,
            ["Taken"] = item.Taken,
            ["Balance"] = item.Balance,
            ["EmployerName"] = model.EmployerName,
          };
          rows.Add(pay);
        }
      }

      // This is the CSV copy of rows: PayPeriodEnd becomes a yyyy-MM-dd string and Accrued and
      // Taken are normalized, while Balance is passed unchanged.
      var Items = new List<object>();
      foreach (var model in orderedModels)
      {
        foreach (var item in model.Entitlements)
        {
          // this one formatted for csv output
          var payItem = new Dictionary<string, object?>
          {
            ["EmployeeId"] = model.EmployeeId,
            ["EmployeeName"] = model.EmployeeName,
            ["PayPeriodEnd"] = $"{model.PayPeriodEnd:yyyy-MM-dd}",
            ["Description"] = item.Description,
            ["Accrued"] = item.Accrued.Normalize(),
            ["Taken"] = item.Taken.Normalize(),
            ["Balance"] = item.Balance,
            ["EmployerName"] = model.EmployerName,
          };
          Items.Add(payItem);
        }
      }

      // Both lists go back through the caller's dictionary, because the method returns no value.
      data["rows"] = rows;
      data["Items"] = Items;
    }

  } // class
} // ns
