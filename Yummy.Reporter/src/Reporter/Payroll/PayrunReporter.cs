/*
 * Writes payroll PDFs through an Ibex FO reporting service whose two templates are embedded in
 * this assembly. Create builds that service asynchronously and then the reporter, because a
 * constructor cannot await. The private Payslip overload turns a payslip into dynamic rows and
 * writes one file. GenerateWeeklyReports calls it for each employer's slips in a week, builds the
 * employer summary through IBusinessPayrollReport, and writes that too. Generate is the single
 * point that renders a report to a file and logs any engine output when rendering fails.
 */
using System.Dynamic;
using System.Text;
using Dorrafen.Report;
using Dorrafen.Report.Ibex;
using Yummy.Alg;
using Yummy.Contractors;
using Yummy.Logging;
using Yummy.Payroll;
using Yummy.Types;
using Yummy.Work;

namespace Yummy.Reporter.Payroll;

/// <summary>
/// Payslip PDFs, and the weekly payroll pack: for each employer, its payslips and a PDF summary of
/// its pay run (employees, hours by activity, and the bill to the farm business).
/// </summary>
public class PayrunReporter
{
    public const string REPORTNAME_Payslip = "PayslipPDF";
    public const string REPORTNAME_WeeklyPayroll = "WeeklyPayrollPDF";

    private readonly string outfolder;
    private readonly IReportingService reportingService;
    private readonly ILoggerFacade logger;

    public PayrunReporter(string outputFolder, IReportingService reportingService, ILoggerFacade logger)
    {
        outfolder = outputFolder;
        this.reportingService = reportingService;
        this.logger = logger;
    }

    public static async Task<IReportingService> CreateService()
    {
        // Both reports use the FO report type and name their templates by embedded-resource path,
        // which CreateAssemblyEmbedded resolves against this assembly.
        var fo = new IbexFoReportType();
        var reports = new List<ReportInfo>
        {
            new ReportInfo(REPORTNAME_Payslip, fo.Name, "PassThrough") { TemplateFileName = "Yummy.Reporter.Payroll.Payslips.payslip.fo" },
            new ReportInfo(REPORTNAME_WeeklyPayroll, fo.Name, "PassThrough") { TemplateFileName = "Yummy.Reporter.Payroll.Employer.weekly_payroll.fo" },
        };
        return await ReportingService.CreateAssemblyEmbedded([fo], System.Reflection.Assembly.GetExecutingAssembly(), reports);
    }

    public static async Task<PayrunReporter> Create(string outputFolder, ILoggerFacade logger)
    {
        return new PayrunReporter(outputFolder, await CreateService(), logger);
    }

    /// <summary>
    /// Writes the payslip as a PDF and returns its path. Entitlements (leave balances) are printed
    /// only when showPersonalLeave is set.
    /// </summary>
    public Task<string> Payslip(PayslipDisplayViewModel payslip, bool showPersonalLeave)
        => Payslip(payslip, showPersonalLeave, null);

    /// <summary>
    /// A null subfolder writes to the output folder itself. That is the public overload's case.
    /// </summary>
    private async Task<string> Payslip(PayslipDisplayViewModel payslip, bool showPersonalLeave, string? subfolder)
    {
        // The template reads the payslip as "p", its lines as "items", and the entitlement keys.
        // Entitlements is set to an empty list when hidden, so the key is always present.
        var data = new Dictionary<string, object>
        {
            ["p"] = payslip,
            ["items"] = payslip.PayslipItems.OrderBy(a => a.WorkDate).ThenBy(a => a.ItemType?.Id).Select(i =>
            {
                dynamic row = new ExpandoObject();
                // Missing dates and activities become empty strings, and a missing description
                // falls back to the item type's. The template then always gets a value.
                row.WorkDate = i.WorkDate?.ToString("dd/MM/yyyy") ?? "";
                row.Description = i.Description ?? i.ItemType?.Description;
                row.Activity = i.Activity?.Description ?? "";
                row.Hours = i.HoursWorked;
                row.Quantity = i.Quantity;
                row.Rate = i.Rate;
                row.Amount = i.Amount;
                return (object)row;
            }).ToList(),
            ["showEntitlements"] = showPersonalLeave,
            ["entitlements"] = showPersonalLeave ? payslip.Entitlements.ToList() : new List<PayeeEntitlementDisplay>(),
        };
        var path = FileTool.PrepareOutputFilePath($"Payslip {payslip.EmployeeId} {payslip.EmployeeName} {payslip.PayPeriodEnd:yyyy-MM-dd}.pdf", outfolder, subfolder);
        await Generate(REPORTNAME_Payslip, data, path);
        return path;
    }

    /// <summary>
    /// For every employer with payslips in the week: one PDF per payslip in a folder named after
    /// the employer, and the employer's weekly summary. Returns the paths written.
    /// </summary>
    public async Task<string[]> GenerateWeeklyReports(YummyWeek week, Contractor[] contractors, IEnumerable<PayslipDisplayViewModel> payslips,
        Contractor farmBusiness, decimal gst, decimal super, IEnumerable<TimesheetActivity> allActivities, bool showPersonalLeave)
    {
        var paths = new List<string>();
        // Keeps only the payslips whose pay period starts inside the given week.
        var weekSlips = payslips.Where(p => YummyWeek.FromDate(p.PayPeriodStart).Equals(week)).ToList();
        foreach (var contractor in contractors)
        {
            var slips = weekSlips.Where(p => p.ContractorId == contractor.Id).OrderBy(p => p.EmployeeId).ToList();
            // An employer with no slips that week gets no folder and no summary.
            if (slips.Count == 0) continue;

            foreach (var slip in slips)
                paths.Add(await Payslip(slip, showPersonalLeave, contractor.ContractorName));

            // The report is built for one employer. Single throws unless exactly one report comes
            // back.
            var report = IBusinessPayrollReport.BuildReports([contractor], slips, gst, super).Single();
            var allocations = report.CostCentres.GetAllocations().ToList();
            var data = new Dictionary<string, object>
            {
                ["weekStart"] = week.StartDate.ToString("dd/MM/yyyy"),
                ["weekEnd"] = week.EndDate.ToString("dd/MM/yyyy"),
                ["EmployerName"] = contractor.GetOfficialName(),
                ["EmployerABN"] = report.BusinessABN,
                ["FarmBusinessName"] = farmBusiness?.GetOfficialName() ?? "",
                ["rows"] = slips.Select(s =>
                {
                    // The cast picks up IPayCosts' gross, tax, net and super members for this
                    // slip.
                    IPayCosts costs = s;
                    dynamic row = new ExpandoObject();
                    row.EmployeeId = s.EmployeeId;
                    row.EmployeeName = s.EmployeeName;
                    // Hours sum every item's HoursWorked with null as 0. totals.Hours below does
                    // the same, so it equals the sum of the rows.
                    row.Hours = s.PayslipItems.Sum(i => i.HoursWorked ?? 0);
                    row.Gross = costs.GrossPay;
                    row.Tax = costs.Tax;
                    row.Net = costs.NetPay;
                    row.Super = costs.SuperPayable;
                    return (object)row;
                }).ToList(),
                // Wage lines (item types below 100) by activity, named from the activity list.
                ["activities"] = slips.SelectMany(s => s.PayslipItems).Where(i => i.ItemType != null && i.ItemType.Id < 100)
                    .GroupBy(i => PayrollCostsPreProcessor.FindActivityNameFromId(allActivities, i.Activity?.Id))
                    .OrderBy(g => g.Key)
                    .Select(g =>
                    {
                        dynamic row = new ExpandoObject();
                        row.Activity = g.Key;
                        row.Hours = g.Sum(i => i.HoursWorked ?? 0);
                        row.Amount = g.Sum(i => i.Amount);
                        return (object)row;
                    }).ToList(),
            };
            dynamic totals = new ExpandoObject();
            totals.Gross = slips.Sum(s => ((IPayCosts)s).GrossPay);
            totals.Tax = slips.Sum(s => ((IPayCosts)s).Tax);
            totals.Net = slips.Sum(s => ((IPayCosts)s).NetPay);
            totals.Super = slips.Sum(s => ((IPayCosts)s).SuperPayable);
            totals.Hours = slips.Sum(s => s.PayslipItems.Sum(i => i.HoursWorked ?? 0));
            // The on-costs, GST and total come from the cost-centre allocations. CostExGst is
            // taken straight from the report.
            totals.Commission = allocations.Sum(a => a.Commission);
            totals.Workcover = allocations.Sum(a => a.Workcover);
            totals.PayrollTax = allocations.Sum(a => a.PayrollTax);
            totals.CostExGst = report.CostExGst;
            totals.Gst = allocations.Sum(a => a.GstAmount);
            totals.Total = allocations.Sum(a => a.Total);
            data["totals"] = totals;

            // The summary goes in the output folder root. The employer's payslips go in a
            // subfolder named after ContractorName.
            var path = FileTool.PrepareOutputFilePath($"Payroll {week.StartDate:yyyy-MM-dd} {contractor.ContractorName}.pdf", outfolder);
            await Generate(REPORTNAME_WeeklyPayroll, data, path);
            // The returned paths list, for each employer in turn, its payslips and then its
            // summary.
            paths.Add(path);
        }
        return paths.ToArray();
    }

    private async Task Generate(string reportName, Dictionary<string, object> data, string path)
    {
        // Collects the engine's messages so they can be logged if rendering fails.
        var stdout = new MemoryStream();
        // FileMode.Create overwrites an existing file of the same name.
        using (var output = new FileStream(path, FileMode.Create, FileAccess.Write))
        {
            // A failed render is only logged as a warning. It does not throw, and the file stays
            // at the path the caller gets back.
            if (!await reportingService.GenerateReportAsync(reportName, data, output, stdout))
                logger.Log(Encoding.UTF8.GetString(stdout.ToArray()), Category.Warn, Priority.Medium);
        }
    }
}
