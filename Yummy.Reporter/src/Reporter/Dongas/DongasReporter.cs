/*
 * Renders two PDF reports, a donga occupancy overview and a rent audit, from in-memory records.
 * ComposeReportInfos pairs each report name with an embedded XSL-FO template and one Ibex FO
 * report type. CreateService registers those pairs with a ReportingService that reads templates
 * from the executing assembly, and Create wraps that service in a reporter bound to an output
 * folder. Each Generate method sorts its input, flattens every record into an ExpandoObject
 * through a ToDic overload, stores the list under a named key with a "now" stamp, and streams the
 * rendered PDF to a file whose path it returns.
 */
using System.Dynamic;
using Dorrafen.Report;
using Dorrafen.Report.Ibex;
using Dorrafen.Report.ReportTypes;
using Yummy.Employees;

namespace Yummy.Reporter.Dongas
{
    public class DongasReporter
    {
        /// <summary>
        /// These names are the keys that tie the registrations in ComposeReportInfos to the
        /// GenerateReportAsync calls, so a renamed value must still match in both places.
        /// </summary>
        public const string REPORTNAME_DongasOverviewPDF = "DongasOverviewPDF";
        public const string REPORTNAME_DongasAuditPDF = "DongasAuditPDF";
        protected string outfolder;
        protected readonly IReportingService reportingService;
        protected readonly Yummy.Logging.ILoggerFacade logger;
        
        public DongasReporter(string outputFolder, IReportingService reportingService, Yummy.Logging.ILoggerFacade logger)
        {
            outfolder = outputFolder;
            this.reportingService = reportingService;
            this.logger = logger;
        }

        /// <summary>
        /// Both report infos share one IbexFoReportType instance, so Distinct leaves a single
        /// report type while the info array keeps both reports.
        /// </summary>
        public static async Task<IReportingService> CreateService(IReportType xamlReportType)
        {
            var reportInfos = ComposeReportInfos();
            
            return await ReportingService
                .CreateAssemblyEmbedded(reportInfos.Select(a => a.Item2).Distinct().ToArray(), 
                                        System.Reflection.Assembly.GetExecutingAssembly(), 
                                        reportInfos.Select(a => a.Item1).ToArray(), null);
        }
        
        /// <summary>
        /// The factory is async because building the service is awaited, while the constructor only
        /// takes an already built service.
        /// </summary>
        public static async Task<DongasReporter> Create(string outputFolder, Yummy.Logging.ILoggerFacade logger)
        {
            var reportingService = await CreateService(new XmlReportType());
            return new DongasReporter(outputFolder, reportingService, logger);
        }

        public async Task<string> GenerateOverviewPDF(List<ExtendedDongaOccupancyViewModel> overview)
        {
            var reportData = new Dictionary<string, object>();
            // The template reads values by dictionary key, so "now" and "overviewRecords" must
            // match the names used in the overview template.
            reportData["now"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            var overviewRecords = new List<ExpandoObject>();

            // OrderBy with ToList builds a new list, so rows come out by donga number and the
            // caller's list keeps its own order.
            overview = overview.OrderBy(a => a.DongaNumber).ToList();
            foreach (var record in overview)
            {
                var occupancyDic = ToDic(record);
                overviewRecords.Add(occupancyDic);
            }

            reportData["overviewRecords"] = overviewRecords;
            // The name carries a timestamp to the minute, so two runs in the same minute produce
            // the same name, and FileMode.Create overwrites any existing file.
            var outpath = FileTool.PrepareOutputFilePath($"dongaoverview-{DateTime.Now.ToString("yyyy-MM-dd HH:mm")}.pdf", outfolder);
            // The using declaration keeps the stream open until the method ends, which is after
            // the awaited rendering has written to it.
            using var outputFs = new FileStream(outpath, FileMode.Create, FileAccess.Write);
            await reportingService.GenerateReportAsync(REPORTNAME_DongasOverviewPDF, reportData, outputFs, null);
            return outpath;
        }

        public async Task<string> GenerateAuditPDF(List<RentAuditReport> audits)
        {
            var reportData = new Dictionary<string, object>();
            // The audit stamp is day-first, unlike the year-first overview stamp.
            reportData["now"] = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
            var auditReports = new List<ExpandoObject>();

            // Audit sections come out in EmployeeId order whatever order the caller passes in.
            audits = audits.OrderBy(a => a.EmployeeId).ToList();
            foreach (var report in audits)
            {
                var reportDic = ToDic(report);
                auditReports.Add(reportDic);
            }

            reportData["auditReports"] = auditReports;
            var outpath = FileTool.PrepareOutputFilePath($"dongaaudit-{DateTime.Now.ToString("yyyy-MM-dd HH:mm")}.pdf", outfolder);
            using var outputFs = new FileStream(outpath, FileMode.Create, FileAccess.Write);
            await reportingService.GenerateReportAsync(REPORTNAME_DongasAuditPDF, reportData, outputFs, null);
            return outpath;
        }
        
        protected static IEnumerable<(ReportInfo, IReportType)> ComposeReportInfos()
        {
            var reportType = new IbexFoReportType();
            
            // TemplateFileName holds a namespace-qualified resource name, which CreateService
            // looks up in the executing assembly.
            var reportInfo_overview = new ReportInfo(REPORTNAME_DongasOverviewPDF, reportType.Name, "PassThrough") {TemplateFileName = "Yummy.Reporter.Dongas.dongasoverview.fo"};
            var reportInfo_audit = new ReportInfo(REPORTNAME_DongasAuditPDF, reportType.Name, "PassThrough") {TemplateFileName = "Yummy.Reporter.Dongas.dongasaudit.fo"};

            return new (ReportInfo, IReportType)[]
            {
               (reportInfo_overview, reportType),
               (reportInfo_audit, reportType)
            };
        }

        /// <summary>
        /// Copies one occupancy into dynamic members. Bond is taken from BondRentToCollect, and a
        /// key date with no value becomes "Not issued" or "Not returned" instead of a date.
        /// </summary>
        protected static ExpandoObject ToDic(ExtendedDongaOccupancyViewModel occupancy)
        {
            dynamic dic = new ExpandoObject();
            dic.AssignedAt = occupancy.AssignedAt;
            dic.Bond = occupancy.BondRentToCollect;
            dic.DisplayName = occupancy.DisplayName;
            dic.DongaId = occupancy.DongaId;
            dic.DongaNumber = occupancy.DongaNumber;
            dic.EmployeeId = occupancy.EmployeeId;
            dic.KeyIssuedOn = occupancy.KeyIssuedOn.HasValue ? occupancy.KeyIssuedOn.Value.ToString("dd/MM/yyyy") : "Not issued";
            dic.KeyReturnedOn = occupancy.KeyReturnedOn.HasValue ? occupancy.KeyReturnedOn.Value.ToString("dd/MM/yyy") : "Not returned";
            dic.UnassignedAt = occupancy.UnassignedAt;

            return dic;
        }

        protected static ExpandoObject ToDic(RentAuditReport report)
        {   
            dynamic dic = new ExpandoObject();
            dic.EmployeeId = report.EmployeeId;
            dic.DisplayName = report.DisplayName;
            dic.LatestKeyIssuedOn = report.LatestKeyIssuedOn.HasValue ? report.LatestKeyIssuedOn.Value.ToString("dd/MM/yyyy") : "Not issued";
            dic.LatestKeyReturnedOn = report.LatestKeyReturnedOn.HasValue ? report.LatestKeyReturnedOn.Value.ToString("dd/MM/yyyy") : "Not returned";
            // Money is rounded to two places with midpoints away from zero, so 12.345 becomes
            // "12.35", where banker's rounding would give 12.34. ToString then uses the current
            // culture.
            dic.CurrentWeeklyRent = decimal.Round(report.CurrentWeeklyRent, 2, MidpointRounding.AwayFromZero).ToString();

            // Each audit carries its own nested list of weekly rows, so the template can repeat
            // them inside each employee's section under the lower-case key weeklyReports.
            List<ExpandoObject> weeklyReports = new List<ExpandoObject>();
            foreach (var weeklyReport in report.WeeklyReports)
            {
                dynamic weeklyRow = new ExpandoObject();
                weeklyRow.AsOfDate = weeklyReport.AsOfDate.ToString("dd/MM/yyyy");
                weeklyRow.Owing = decimal.Round(weeklyReport.Owing, 2, MidpointRounding.AwayFromZero).ToString();
                weeklyRow.PaidForWeek = decimal.Round(weeklyReport.PaidForWeek, 2, MidpointRounding.AwayFromZero).ToString();
                weeklyRow.TotalRentPaid = decimal.Round(weeklyReport.TotalRentPaid, 2, MidpointRounding.AwayFromZero).ToString();
                weeklyRow.TotalRentDue = decimal.Round(weeklyReport.TotalRentDue, 2, MidpointRounding.AwayFromZero).ToString();
                weeklyReports.Add(weeklyRow);
            }

            dic.weeklyReports = weeklyReports;
            return dic;
        }
    }
}
