/*
 * Registers and runs a pay-details report in a WPF (XML template) form and a CSV form, and turns
 * payslips into row lists for those templates. GetReportInfos ties each report-name constant to a
 * template file. RunReport maps the format string to the matching name and passes the shared data
 * dictionary to ITalredexPayslipsReport.run with the injected reporting service. practice reads
 * startDate, endDate and payslips from that dictionary, flattens the payslips into pay items, and
 * writes back endDateString, a raw-value "rows" list and a text-formatted "Items" list.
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
  public class PayDetailsDailyReport : ITalredexPayslipsReport
  {
    /// <summary>
    /// These names link each ReportInfo built in GetReportInfos to the name RunReport passes on, so
    /// both uses must stay identical.
    /// </summary>
    public const string REPORTNAME_PayDetailsReportWpf = "PayDetailsDailyReportWpf";
    public const string REPORTNAME_PayDetailsReportCsv = "PayDetailsDailyReportCsv";

    public static IEnumerable<Dorrafen.Report.ReportInfo> GetReportInfos()
    {
      var reportInfoWpf = new ReportInfo.Builder()
        .CsXml(REPORTNAME_PayDetailsReportWpf)
        .TemplateFileName("Yummy.Reporter.Payroll.Payslips.pay_details_daily.xml")
        .Build();

      var reportInfoCsv = new ReportInfo.Builder()
        .CsCsv(REPORTNAME_PayDetailsReportCsv)
        .TemplateFileName("Yummy.Reporter.Payroll.Payslips.pay_details_daily.csv")
        .Build();
      return [reportInfoWpf, reportInfoCsv];
    }

    private IReportingService reportingService;
    public PayDetailsDailyReport(IReportingService reportingService)
    {
      this.reportingService = reportingService;
    }

    public string ReportName => "Pay Details";

    public string[] Formats => ["wpf", "csv"];

    public Task<ResultMessage<Stream>> RunReport(IDictionary<string, object?> data, string format)
    {
      // Matching is exact and case-sensitive, so "CSV" or "Wpf" reach the default arm and return a
      // failed result instead of throwing.
      return format switch
      {
        "csv" => ITalredexPayslipsReport.run(data, REPORTNAME_PayDetailsReportCsv, reportingService),
        "wpf" => ITalredexPayslipsReport.run(data, REPORTNAME_PayDetailsReportWpf, reportingService),
        _ => Task.FromResult(ResultMessage<Stream>.Fail("unsupported format " + format))
      };
    }

    public async Task practice(
    string format,
    Dictionary<string, object> data)
    {
      // The casts throw KeyNotFoundException if a key is missing and InvalidCastException if it
      // holds another type; the null-forgiving operator only silences warnings.
      var startDate = (DateTime)data["startDate"]!;
      var endDate = (DateTime)data["endDate"]!;
      var viewModels = (IEnumerable<PayslipDisplayViewModel>)data["payslips"]!;
      data["endDateString"] = endDate.ToShortDateString();

      // Items with CostTypeId 99 or above are dropped. The rest are sorted by employer and then
      // employee id, and because OrderBy is stable, one employee's items keep their flattened
      // order.
      var items = PayItemFlat.FromPayslips(viewModels)
        .Where(a => a.CostTypeId < 99)
        .OrderBy(a => a.EmployerName)
        .ThenBy(a => a.EmployeeId)
        .ToList();

      var rows = new List<object>();
      foreach (var row in items)
      {
        // A piece-rate wage item puts its whole cost in PiecePay and 0 in HourlyPay, and any other
        // item does the reverse, so HourlyPay plus PiecePay always equals Pay.
        var pay = new Dictionary<string, object?>
        {
          ["EmployeeId"] = row.EmployeeId,
          ["EmployeeName"] = row.EmployeeName,
          ["EmployerName"] = row.EmployerName,
          ["WorkDate"] = row.WorkDate,
          ["LocationName"] = row.LocationName,
          ["Category"] = row.Category,
          ["GlCode"] = row.GlCode,
          ["CostTypeName"] = row.CostTypeName,
          ["ActivityName"] = row.ActivityName,
          ["Description"] = row.ActivityName ?? row.CostTypeName,
          ["HoursWorked"] = row.HoursWorked?.Normalize(),
          ["Quantity"] = row.Quantity,
          ["Rate"] = row.Rate?.Normalize(),
          ["HourlyPay"] = (row.CostTypeId == (int)PayslipItemTypes.PieceRateWage) ? 0M : row.Cost.Normalize(),
          ["PiecePay"] = (row.CostTypeId == (int)PayslipItemTypes.PieceRateWage) ? row.Cost.Normalize() : 0M,
          ["Pay"] = row.Cost.Normalize(),
        };
        rows.Add(pay);
      }

      // Uses the same items in the same order as rows, but WorkDate becomes a yyyy-MM-dd string
      // and Pay a two-decimal currency string in the current culture, e.g. 1234.5 gives
      // "$1,234.50" under en-US.
      var Items = new List<object>();
      foreach (var item in items)
      {
        // this one formatted for csv output
        var payItem = new Dictionary<string, object?>
        {
          ["EmployeeId"] = item.EmployeeId,
          ["EmployeeName"] = item.EmployeeName,
          ["EmployerName"] = item.EmployerName,

          ["WorkDate"] = $"{item.WorkDate:yyyy-MM-dd}",
          ["LocationName"] = item.LocationName,
          ["Category"] = item.Category,
          ["GlCode"] = item.GlCode,
          ["CostTypeName"] = item.CostTypeName,
          ["ActivityName"] = item.ActivityName,
          ["Description"] = item.ActivityName ?? item.CostTypeName,
          ["HoursWorked"] = item.HoursWorked?.Normalize(),
          ["Quantity"] = item.Quantity,
          ["Rate"] = item.Rate?.Normalize(),
          ["HourlyPay"] = (item.CostTypeId == (int)PayslipItemTypes.PieceRateWage) ? 0M : item.Cost.Normalize(),
          ["PiecePay"] = (item.CostTypeId == (int)PayslipItemTypes.PieceRateWage) ? item.Cost.Normalize() : 0M,
          ["Pay"] = $"{item.Cost:c2}"
        };
        Items.Add(payItem);
      }

      // The method returns nothing, so its results leave only through the caller's dictionary.
      data["rows"] = rows;
      data["Items"] = Items; // csv
    }

  } // class
} // ns
