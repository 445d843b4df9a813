/*
 * Builds a monthly production costs report in a WPF form (XML template) and a CSV form, and runs
 * it through the reporting service. RunReport picks the report name that matches the requested
 * format and passes the data dictionary to ITalredexPayslipsReport.run. practice fills that
 * dictionary first. It reads the date range, contractors, payslips and rates, then builds business
 * payroll reports. It adds flags for which grouping columns vary, one row per cost allocation per
 * calendar month, and overall totals.
 */
using Dorrafen.Report;
using System.Collections.Generic;
using System;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Types;
using Yummy.Financial;
using Yummy.Payroll;
using Dorrafen.Report.Ibex;

namespace Yummy.Reporter.Payroll;

/// <summary>
/// Monthly Production Costs Report
/// </summary>
public class MonthlyProductionCostsReport : ITalredexPayslipsReport
{
    /// <summary>
    /// Registers both report variants, linking each name constant to its template resource, so the
    /// names used in RunReport must match these.
    /// </summary>
    public static IEnumerable<ReportInfo> GetReportInfos()
    {
        ReportInfo reportInfo = new ReportInfo.Builder().CsXml(REPORTNAME_MonthlyProductionCostsReportWpf).TemplateFileName("Yummy.Reporter.Payroll.Payslips.monthly_production_costs.xml").Build();
        ReportInfo reportInfo2 = new ReportInfo.Builder().CsCsv(REPORTNAME_MonthlyProductionCostsReportCsv).TemplateFileName("Yummy.Reporter.Payroll.Payslips.monthly_production_costs.csv").Build();
        return [reportInfo, reportInfo2];
    }
    public MonthlyProductionCostsReport(IReportingService reportingService)
    {
        this.reportingService = reportingService;
    }
    public const string REPORTNAME_MonthlyProductionCostsReportWpf = "MonthlyProductionCostsReportWpf";
    public const string REPORTNAME_MonthlyProductionCostsReportCsv = "MonthlyProductionCostsReportCsv";

    readonly IReportingService reportingService;

    public string ReportName => "Monthly Production Costs";

    public string[] Formats => ["wpf", "csv"];

    /// <summary>
    /// Only "csv" and "wpf" are accepted, and the match is case-sensitive. Any other string returns
    /// a failed result instead of throwing.
    /// </summary>
    public Task<ResultMessage<Stream>> RunReport(IDictionary<string, object>? data, string format)
    {
        return format switch
        {
            "csv" => ITalredexPayslipsReport.run(data, REPORTNAME_MonthlyProductionCostsReportCsv, reportingService),
            "wpf" => ITalredexPayslipsReport.run(data, REPORTNAME_MonthlyProductionCostsReportWpf, reportingService),
            _ => Task.FromResult(ResultMessage<Stream>.Fail($"unsupported format {format}")),
        };
    }

    public async Task practice(string format, Dictionary<string, object> data)
    {
        // Each key must be present and hold exactly the cast type, or the indexer or unboxing cast
        // throws. For example, superRate and gstRate must be boxed decimals, not doubles.
        var (start, end, org, payslips, superRate, gstRate) = (((DateTime)data["startDate"],
                                            (DateTime)data["endDate"],
                                            (IEnumerable<Contractors.Contractor>)data["employers"],
                                            (IEnumerable<PayslipDisplayViewModel>)data["payslips"],
                                            (decimal)data["superRate"],
                                            (decimal)data["gstRate"]));
        data["endDateString"] = end.ToShortDateString();
        var report = IBusinessPayrollReport.BuildReports(org.ToArray(), payslips, gstRate, superRate);
        var costs = report.SelectMany(a => a.CostCentres.Costs);
        // Each flag is true only when more than one distinct value appears across all cost
        // entries, telling the template whether that column varies.
        data["doOrgs"] = costs.Select(a => a.OrgCode).Distinct().Count() > 1;
        data["doStates"] = costs.Select(a => a.State).Distinct().Count() > 1;
        data["doRegions"] = costs.Select(a => a.Region).Distinct().Count() > 1;
        data["doGlCodes"] = costs.Select(a => a.GlCode).Distinct().Count() > 1;
        // Categories are flagged only when there are more distinct categories than division names,
        // meaning some division splits into several categories.
        data["doCats"] = costs.Select(a => a.Category).Distinct().Count() > costs.Select(a => a.DivisionName).Distinct().Count();
        var rows = new List<dynamic>();
        // Months start on the first of the start month and continue while before end. Start 15
        // March and end 10 May gives March, April and May, while an end of 1 May stops after
        // April.
        for (DateTime month = new(start.Year, start.Month, 1); month < end; month = month.AddMonths(1))
        {
            // Each payroll report is counted in the month that contains its PeriodEnd. That
            // month's costs are combined and allocated, then hourly and piece entries are merged
            // and collapsed before sorting by location and category.
            foreach (var a in BusinessCostAllocation.CollapseUp(BusinessCostAllocation.MergeHourlyAndPiece(new CostCentres(CostCentreCost.Combine(report.Where(b => b.PeriodEnd >= month && b.PeriodEnd < month.AddMonths(1)).SelectMany(b => b.CostCentres.Costs))).GetAllocations()))
                .OrderBy(b => b.LocationName).ThenBy(b => b.Category).ToList())
            {
                dynamic row = new ExpandoObject();
                row.Month = month.ToShortDateString() ?? "";
                row.DivisionCode = a.DivisionCode;
                row.DivisionName = a.DivisionName;
                row.DivisionCostCentreCode = a.DivisionCostCentreCode;
                row.OrgCode = a.OrgCode;
                row.State = a.State;
                row.Region = a.Region;
                row.LocationName = a.LocationName;
                row.LocationCostCentreCode = a.LocationCostCentreCode;
                row.Category = a.Category;
                row.GlCode = a.GlCode;
                row.HoursWorked = a.HoursWorked;
                row.Gross = a.GrossCost;
                row.CostExGst = a.Subtotal;
                rows.Add(row);
            }
        }
        data["rows"] = rows;
        dynamic totals = new ExpandoObject();
        // Totals sum every built report, including any whose PeriodEnd falls outside the month
        // loop.
        totals.HoursWorked = report.Sum(a => a.CostCentres.Costs.Sum(c => c.HoursWorked));
        totals.Gross = report.Sum(a => ((IPayCosts)a.CostCentres).GrossPay);
        totals.CostExGst = report.Sum(a => a.CostExGst);
        data["totals"] = totals;
    }
}
