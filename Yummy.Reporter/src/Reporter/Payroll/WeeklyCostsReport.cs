/*
 * Registers two report definitions, one built from an XML template for the "wpf" format and one
 * from a CSV template, and sends RunReport to the shared ITalredexPayslipsReport.run under the
 * matching name. The practice method fills the given dictionary in place for those templates. It
 * reads the period, contractors, payslips and rates, builds business payroll reports, and sets
 * flags for which cost-centre columns vary. It then walks the period week by week, making one row
 * per merged allocation, and stores overall totals. Each expected key must hold a value of the
 * cast type, or a cast throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using Dorrafen.Report;
using Yummy.Financial;
using Yummy.Payroll;
using Yummy.Types;
using Yummy.Contractors;

namespace Yummy.Reporter.Payroll;

public class WeeklyCostsReport : ITalredexPayslipsReport
{
        /// <summary>
        /// These names tie GetReportInfos to RunReport, so a renamed constant changes both the
        /// registration and the lookup together.
        /// </summary>
        public const String REPORTNAME_WeeklyCostsReportWpf   = "WeeklyCostsReportWpf";
        public const String REPORTNAME_WeeklyCostsReportCsv   = "WeeklyCostsReportCsv";

        public static IEnumerable<ReportInfo> GetReportInfos()
        {
            var httpInfo = new ReportInfo.Builder().CsXml(REPORTNAME_WeeklyCostsReportWpf).TemplateFileName("Yummy.Reporter.Payroll.Payslips.weekly_costs.xml").Build();
            var csvInfo      = new ReportInfo.Builder().CsCsv(REPORTNAME_WeeklyCostsReportCsv).TemplateFileName("Yummy.Reporter.Payroll.Payslips.weekly_costs.csv").Build();

            return [httpInfo, csvInfo];
        }

        Dorrafen.Report.IReportingService reportingService;

        public WeeklyCostsReport( Dorrafen.Report.IReportingService reportingService)
        {
            this.reportingService = reportingService;
        }

        public string ReportName => "Weekly Costs";

        public string[] Formats => ["wpf", "csv"];

        /// <summary>
        /// Format matching is exact and case-sensitive, so "CSV" takes the failure branch, which
        /// returns a completed failed result rather than throwing.
        /// </summary>
        public Task<Yummy.Types.ResultMessage<Stream>> RunReport(IDictionary<string, object> data, string format)
            => format switch
            {
                "csv" => ITalredexPayslipsReport.run(data, REPORTNAME_WeeklyCostsReportCsv, reportingService),
                "wpf" => ITalredexPayslipsReport.run(data, REPORTNAME_WeeklyCostsReportWpf, reportingService),
                _ => Task.FromResult(Yummy.Types.ResultMessage<Stream>.Fail($"unsupported format {format}"))
            };

    public async Task practice(string format, Dictionary<string, Object> data)
    {
        var startDate = (DateTime) data["startDate"];
        var endDate = (DateTime) data["endDate"];
        // Contractors are read from the "employers" key.
        var contractors = (IEnumerable<Contractor>) data["employers"];
        var payslips = (IEnumerable<PayslipDisplayViewModel>) data["payslips"];
        var superRate = (decimal) data["superRate"];
        var gstRate = (decimal) data["gstRate"];
        // The end date goes back into the dictionary as a culture-dependent short date string for
        // the template.
        data["endDateString"]= endDate.ToShortDateString();
        IEnumerable<IBusinessPayrollReport> reports=IBusinessPayrollReport.BuildReports(contractors.ToArray(),
                payslips,
                gstRate,
                superRate
            )
            ;
           // costs is a lazy query, so each flag below enumerates every report's costs again.
           var costs=reports.SelectMany(a=>a.CostCentres.Costs);
            // Each flag is true only when more than one distinct value appears; for state, region,
            // GL code and cost type, null or empty values are ignored, so one named state plus
            // blanks gives false.
            data["doOrgs"] = costs.Select(a=>a.OrgCode).Distinct().Count()>1;
            data["doStates"] = costs.Select(a=>a.State).Distinct().Where(a=>!string.IsNullOrEmpty(a)).Count()>1;
            data["doRegions"] = costs.Select(a=>a.Region).Distinct().Where(a=>!string.IsNullOrEmpty(a)).Count()>1;
            data["doGlCodes"] = costs.Select(a=>a.GlCode).Distinct().Where(a=>!string.IsNullOrEmpty(a)).Count()>1;
            data["doCostTypes"] = costs.Select(a=>a.CostTypeName).Where(a=>!string.IsNullOrEmpty(a)).Distinct().Count()>1;
            // This is true when distinct categories outnumber distinct division names, e.g. 3
            // categories across 2 divisions.
            data["doCats"] = costs.Select(a=>a.Category).Distinct().Count()>costs.Select(a=>a.DivisionName).Distinct().Count();
           
        List<object> rows = [];

        YummyWeek week = YummyWeek.FromDate(startDate);
        // Weeks are walked from the week containing startDate; a week is processed while its end
        // date is on or before endDate, so a one-week period (start to start+6) gives that week.
        while (week.EndDate <= endDate)
        {
            
                 // A report counts for a week when its PeriodEnd is after StartDate and on or
                 // before EndDate, so one ending exactly on StartDate belongs to the previous
                 // week; costs are combined, hourly and piece allocations merged, then sorted by
                 // location, category and activity.
                 var allocations = BusinessCostAllocation.MergeHourlyAndPiece(new CostCentres(CostCentreCost.Combine(
                    reports
                        .Where(a=>a.PeriodEnd>week.StartDate && a.PeriodEnd<=week.EndDate)
                        .SelectMany(a=>a.CostCentres.Costs)))
                .GetAllocations())
                .OrderBy(a => a.LocationName)
                .ThenBy(a => a.Category)
                .ThenBy(a => a.ActivityName)
                .ToList();

            foreach (var allocation in allocations)
            {
                    // Rows are ExpandoObjects so the template reads fields by name; note Account
                    // carries GlCode and CostExGst carries Subtotal.
                    dynamic row = new System.Dynamic.ExpandoObject();
                    row.PeriodStart = week.StartDate.ToShortDateString() ?? "";
                    row.DivisionCode= allocation.DivisionCode;
                    row.DivisionName = allocation.DivisionName;
                    row.State = allocation.State;
                    row.Region = allocation.Region;
                    row.LocationName = allocation.LocationName;
                    row.ActivityName = allocation.ActivityName;
                    row.Category = allocation.Category;
                    row.Account = allocation.GlCode;
                    row.CostTypeName = allocation.CostTypeName;
                    row.OrgCode  = allocation.OrgCode;
                    row.HoursWorked = allocation.HoursWorked;
                    row.Gross = allocation.GrossCost;
                    row.Super = allocation.Super;
                    row.Commission = allocation.Commission;
                    row.CostExGst = allocation.Subtotal;

                    rows.Add(row);
            }
            

            // Advancing is what ends the loop once a week's end passes endDate.
            week = week.GetNextWeek();
        }

        data["rows"] = rows;
        
        
          dynamic totals = new System.Dynamic.ExpandoObject();
            // Totals sum every report, including any whose period end lies outside the weeks
            // walked above, so they need not match the sum of rows.
            totals.HoursWorked = reports.Sum(a=>a.CostCentres.Costs.Sum(c=>c.HoursWorked));
            totals.Gross=reports.Sum(a=>((IPayCosts)a.CostCentres).GrossPay);
            totals.Super=reports.Sum(a=>((IPayCosts)a.CostCentres).SuperPayable);
            totals.CostExGst = reports.Sum(a=>a.CostExGst);
            // Workers are counted once per distinct EmployeeId across all payslips.
            totals.WorkerCount = payslips.Select(s=>s.EmployeeId).Distinct().Count();
            data["totals"] = totals;
        
    }
}
