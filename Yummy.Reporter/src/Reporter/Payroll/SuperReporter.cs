/*
 * Writes employee super records for one contractor to a CSV file through a single templated CSV
 * report. ContractorSuperCsv converts the records with DicTool, names the file from the first
 * record's period and contractor, and streams the report into the output folder.
 */
using Dorrafen.Report;
using Dorrafen.Report.ReportTypes;
using Yummy.Logging;
using Yummy.Payroll;
using System.Reflection;

namespace Yummy.Reporter.Payroll
{
    public class SuperReporter
    {
        public const string REPORTNAME_Super= "Super";
        private string outfolder;
        private readonly IReportingService reportingService;
        private readonly ILoggerFacade logger;

        public SuperReporter(string outputFolder, IReportingService reportingService, ILoggerFacade logger)
        {
            outfolder = outputFolder;
            this.reportingService = reportingService;
            this.logger = logger;
        }

        public static async Task<IReportingService> CreateService()
        {
            var csv = new CsvReportType();
            var reports = new List<ReportInfo>();
            reports.Add(new ReportInfo(REPORTNAME_Super, csv.Name, "PassThrough"));
            // reports[0] is the only entry, the Super report added above, and it gets the template
            // file name used for that report.
            reports[0].TemplateFileName = "Yummy.Reporter.Payroll.super.txt";
            return await ReportingService.CreateAssemblyEmbedded(new IReportType[] { csv }, Assembly.GetExecutingAssembly(), reports);
        }

        public static async Task<SuperReporter> Create(string outputFolder, ILoggerFacade logger)
        {
            var reportingService = await CreateService();
            return new SuperReporter(outputFolder, reportingService, logger);
        }

        public async Task<string?> ContractorSuperCsv(IEnumerable<EmployeeSuperRecord> records)
        {
            // Null or empty input writes no file and returns null. Count() walks the whole
            // sequence and First() is read three times below, so records must be re-readable.
            if (records == null || records.Count() == 0)
            {
                return null;
            }
            var dict = DicTool.ToTemplatedCsvData(records);
            var periodstart = records.First().PeriodStartDate;
            var periodend = records.First().PeriodEndDate;
            // Period and contractor come from the first record only. The start is formatted as
            // year, abbreviated month and day, and the end as month and day with no year, using
            // current-culture month names.
            var weekpair = periodstart.ToString("yyyy MMM-d") + " to " + periodend.ToString("MMM-d");
            var path = FileTool.PrepareOutputFilePath($"Super {weekpair} {records.First().ContractorName}.csv", this.outfolder);
            using (var output = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                await this.reportingService.GenerateReportAsync(
                    REPORTNAME_Super, dict, output, null, true
                );
            }
            return path;
        }
    }
}
