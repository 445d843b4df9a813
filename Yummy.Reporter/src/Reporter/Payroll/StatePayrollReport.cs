/*
 * Provides a "State Payroll" report in two formats: each format maps to a named template
 * registered by GetReportInfos, and RunReport passes the caller's data to the shared run helper
 * under that template name. The practice method fills a data dictionary in place. It reads the
 * period, employer, payslips and rates, builds business payroll reports, and adds one row per
 * state, region and location to that dictionary, along with overall totals.
 */
using Dorrafen.Report;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Reporter.Payroll
{
    public class StatePayrollReport : ITalredexEmployerPayslipsReport, ITalredexReport
    {
        public const string REPORTNAME_StatePayrollReportWpf = "StatePayrollReportWpf";
        public const string REPORTNAME_StatePayrollReportCsv = "StatePayrollReportCsv";
        /// <summary>
        /// The two names returned here are the same constants RunReport passes on, so a template is
        /// found only if these stay in step.
        /// </summary>
        public static IEnumerable<ReportInfo> GetReportInfos()
        {
            var xmlreport = new ReportInfo.Builder()
                .CsXml(REPORTNAME_StatePayrollReportWpf)
                .TemplateFileName("Yummy.Reporter.Payroll.Employer.state_payroll.xml")
                .Build();
            var csvreport = new ReportInfo.Builder()
                .CsCsv(REPORTNAME_StatePayrollReportCsv)
                .TemplateFileName("Yummy.Reporter.Payroll.Employer.state_payroll.csv")
                .Build();
            return [xmlreport, csvreport];
        }

        private IReportingService reportingService;

        public StatePayrollReport(IReportingService reportingService)
        {
            this.reportingService = reportingService;
        }

        public string ReportName => "State Payroll";

        public string[] Formats => ["wpf", "csv"];

        public Task<ResultMessage<Stream>> RunReport(IDictionary<string, object> data, string format)
        {
            // The match is case-sensitive: "CSV" or "Wpf" falls through to the failure result.
            switch (format)
            {
                case "csv":
                    return ITalredexEmployerPayslipsReport.run(data, REPORTNAME_StatePayrollReportCsv, reportingService);
                case "wpf":
                    return ITalredexEmployerPayslipsReport.run(data, REPORTNAME_StatePayrollReportWpf, reportingService);
                default:
                    // Unknown formats give a completed failed result instead of throwing.
                    return Task.FromResult(ResultMessage<Stream>.Fail("unsupported format " + format));
            }
        }

        public async Task practice(string format, Dictionary<string, object> data)
        {
            // These casts throw if a key is missing or holds another type.
            var startDate = (DateTime)data["startDate"];
            var endDate = (DateTime)data["endDate"];
            var employer = (Contractors.Contractor)data["employer"];
            var org = (Central.Organisation)data["org"];
            var rslips = (IEnumerable<Yummy.Payroll.PayslipDisplayViewModel>)data["payslips"];
            var superRate = (decimal)data["superRate"];
            var gstRate = (decimal)data["gstRate"];


            data["EmployerName"] = employer.GetOfficialName();
            data["endDateString"] = endDate.ToShortDateString();

            // Only this one employer is passed, so every report built here belongs to it.
            IEnumerable<Yummy.Payroll.IBusinessPayrollReport> reports = Yummy.Payroll.IBusinessPayrollReport.BuildReports([employer], rslips, gstRate, superRate);
            List<dynamic> rows = [];
            foreach (var r in reports)
            {
                // This query is lazy and is re-run by each group's Min, Max and Count below. If no
                // payslip matches, Min and Max throw.
                var filtRslips = rslips.Where(a => a.ContractorId == r.ContractorId && a.PayPeriodEnd == r.PeriodEnd);
                // Allocations are grouped on all three location fields and ordered state, then
                // region, then location name, which sets the row order.
                var sets = r.CostCentres.GetAllocations()
                    .GroupBy(c => new
                    {
                        c.State,
                        c.Region,
                        c.LocationName,
                    })
                    .OrderBy(g => g.Key.State)
                    .ThenBy(g => g.Key.Region)
                    .ThenBy(g => g.Key.LocationName)
                    .Select(g => new
                    {
                        r.PeriodStart,
                        r.PeriodEnd,
                        MinPaymentDate = filtRslips.Min(s => s.PaymentDate),
                        MaxPaymentDate = filtRslips.Max(s => s.PaymentDate),
                        g.Key.State,
                        g.Key.Region,
                        g.Key.LocationName,
                        Gross = g.Sum(a => a.GrossCost),
                        Super = g.Sum(a => a.Super),
                        WorkerCount = filtRslips.Where(s => s.PayslipItems
                        .Any(i => i.Location?.LocationName == g.Key.LocationName))
                            .Select(s => s.EmployeeId)
                            .Distinct()
                            .Count(),
                    });
                foreach (var slip in sets)
                {
                    dynamic row = new ExpandoObject();
                    // ToShortDateString follows the current culture, so the date text varies by
                    // machine settings.
                    row.PeriodStart = slip.PeriodStart.ToShortDateString() ?? "";
                    row.PeriodEnd = slip.PeriodEnd.ToShortDateString() ?? "";
                    row.MinPaymentDate = slip.MinPaymentDate.ToShortDateString() ?? "";
                    row.MaxPaymentDate = slip.MaxPaymentDate.ToShortDateString() ?? "";
                    row.State = slip.State;
                    row.Region = slip.Region;
                    row.LocationName = slip.LocationName;
                    row.Gross = slip.Gross;
                    row.Super = slip.Super;
                    row.WorkerCount = slip.WorkerCount;
                    rows.Add(row);
                }
            }
            data["rows"] = rows;

            dynamic totals = new ExpandoObject();
            // Totals come from each report's cost-centres, cast to IPayCosts, not from the rows.
            // The cast throws if that type is not implemented.
            totals.Gross = reports.Sum(a => ((Yummy.Payroll.IPayCosts)a.CostCentres).GrossPay);
            totals.Super = reports.Sum(a => ((Yummy.Payroll.IPayCosts)a.CostCentres).SuperPayable);
            // This counts distinct employees across all payslips. If two employees each worked at
            // two locations, the rows show 2 and 2 but the total shows 2.
            totals.WorkerCount = rslips.Select(s => s.EmployeeId).Distinct().Count();
            data["totals"] = totals;

        }


    }
}
