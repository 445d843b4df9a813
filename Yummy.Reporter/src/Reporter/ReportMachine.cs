/*
 * Sets up one reporting service that holds every payroll and cost report, then exposes the report
 * objects that use it. Create collects the ReportInfos of eight report classes and registers them,
 * with XML, CSV and text report types, against the assembly holding this code. It then passes the
 * resulting service to the constructor, which builds one instance of each class around it. Create
 * and the constructor name the same eight classes in the same order, so a new report has to be
 * added in both places.
 */
using Dorrafen.Report;
using Dorrafen.Report.ReportTypes;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Yummy.Logging;
using Yummy.Reporter.Payroll;

namespace Yummy.Reporter;

public class ReportMachine
{
    protected readonly IReportingService reportingService;
    protected readonly ILoggerFacade logger;

    /// <summary>
    /// Filled only in the constructor, and Reports hands it out in insertion order.
    /// </summary>
    private List<ITalredexReport> agreports = new List<ITalredexReport>();
    
    public ReportMachine(IReportingService reportingService, ILoggerFacade logger)
    {
        this.reportingService = reportingService;
        this.logger = logger;
        agreports.Add(new EmployerPaymentAllocation(reportingService));
        agreports.Add(new PayrollEmployerWeeks(reportingService));
        agreports.Add(new EmployeePayStatsReport(reportingService));
        agreports.Add(new PayDetailsDailyReport(reportingService));
        agreports.Add(new PayEntitlementsReport(reportingService));
        agreports.Add(new StatePayrollReport(reportingService));
        agreports.Add(new MonthlyProductionCostsReport(reportingService));
        agreports.Add(new WeeklyCostsReport(reportingService));
    }

    public static async Task<ReportMachine> Create(ILoggerFacade logger)
    {
        var reportinfos = new List<ReportInfo>();

        reportinfos.AddRange(EmployerPaymentAllocation.GetReportInfos());
        reportinfos.AddRange(PayrollEmployerWeeks.GetReportInfos());
        reportinfos.AddRange(EmployeePayStatsReport.GetReportInfos());
        reportinfos.AddRange(PayDetailsDailyReport.GetReportInfos());
        reportinfos.AddRange(PayEntitlementsReport.GetReportInfos());
        reportinfos.AddRange(StatePayrollReport.GetReportInfos());
        reportinfos.AddRange(MonthlyProductionCostsReport.GetReportInfos());
        reportinfos.AddRange(WeeklyCostsReport.GetReportInfos());
        
        // Only these three report types are given to the service, whereas AgronomyReporter
        // registers CSV alone.
        IReportingService service = await Dorrafen.Report.ReportingService.CreateAssemblyEmbedded(
            new List<IReportType>(){new XmlReportType(), new CsvReportType(),  new TextReportType()},
            Assembly.GetExecutingAssembly(),
            reportinfos);
        
        return new ReportMachine(service, logger);
    }

   
    /// <summary>
    /// Returns the list itself typed as IEnumerable, so every caller sees the same eight report
    /// instances.
    /// </summary>
    public IEnumerable<ITalredexReport> Reports
    {
        get => agreports;
    }
   
}
