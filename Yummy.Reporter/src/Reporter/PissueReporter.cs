/*
 * Writes CSV report files. Create sets up a reporting service holding one embedded CSV report with
 * no script. Each public method builds a table as a list of rows, with the header row first, and
 * passes it to write. write runs that report into a new file in the output folder and returns the
 * file's path. HistorySheet puts the records in order of issue time. PackerTotals gives each
 * employee one row and each punnet type that was packed one column.
 */
using Dorrafen.Report;
using Dorrafen.Report.ReportTypes;
using Yummy.Employees;
using Yummy.List;
using Yummy.Reporter;

namespace Yummy.Packing.PunnetIssue;

/// <summary>
/// Punnet issue CSV reports (003's punnet issue status page): a week's issue history, one line
/// per issue, and the season's punnets packed per packer, one column per punnet type.
/// </summary>
public class PissueReporter
{
   private const string REPORTNAME_Csv = "PissueCsv";
   protected string outfolder;
   protected readonly IReportingService reportingService;
   protected readonly Logging.ILoggerFacade logger;

   public PissueReporter(string outputFolder, IReportingService reportingService, Logging.ILoggerFacade logger)
   {
      this.outfolder = outputFolder;
      this.reportingService = reportingService;
      this.logger = logger;
   }

   public static async Task<PissueReporter> Create(string outputFolder, Logging.ILoggerFacade logger)
   {
      var csvRpt = new CsvReportType();
      var service = await ReportingService.CreateAssemblyEmbedded(new IReportType[] { csvRpt }, System.Reflection.Assembly.GetExecutingAssembly(),
         new List<ReportInfo> { new ReportInfo.Builder().NoScriptCsv(REPORTNAME_Csv).Build() });
      return new PissueReporter(outputFolder, service, logger);
   }

   public Task<string> HistorySheet(PackingPunnetDisplayVM[] records, string fileName)
   {
      var rows = new List<List<object>>
      {
         new() { "Issued at", "Action", "Employee id", "Employee", "Employer", "Punnet type", "Quantity", "Receipt", "Station" }
      };
      rows.AddRange(records.OrderBy(r => r.IssuedAt).Select(r => new List<object>
         { r.IssuedAt.ToString("yyyy-MM-dd HH:mm"), r.Action, r.EmployeeId, r.EmployeeName, r.EmployerName, r.PunnetType, r.Quantity, r.Receipt, r.StationName }));
      return write(rows, fileName);
   }

   public Task<string> PackerTotals(IEnumerable<PackerTotal> totals, IEnumerable<PunnetType> punnetTypes, IEnumerable<EmployeeSummary> employees, string fileName)
   {
      // Only types that appear in some total get a column. A type in punnetTypes that nobody
      // packed is left out, and a type id missing from punnetTypes has no column.
      var used = totals.SelectMany(t => t.PunnetPackTotals.Select(p => p.punnetTypeId)).ToHashSet();
      var columns = punnetTypes.Where(p => used.Contains(p.PunnetTypeId)).OrderBy(p => p.Description).ToArray();
      var header = new List<object> { "Employee id", "Employee", "Last worked" };
      header.AddRange(columns.Select(c => c.Description));
      var rows = new List<List<object>> { header };
      foreach (var t in totals.OrderBy(t => t.EmployeeId))
      {
         // An employee not found in employees gets an empty name instead of null.
         var row = new List<object> { t.EmployeeId, employees.FirstOrDefault(e => e.EmployeeId == t.EmployeeId)?.DisplayName ?? "", t.LastWorkPeriod.ToString("yyyy-MM-dd") };
         // A packer with no entry for a type gets 0, because the sum of nothing is 0. Several
         // entries for one type add up: 12 and 8 give 20.
         row.AddRange(columns.Select(c => (object)t.PunnetPackTotals.Where(p => p.punnetTypeId == c.PunnetTypeId).Sum(p => p.punnetCount)));
         rows.Add(row);
      }
      return write(rows, fileName);
   }

   private async Task<string> write(List<List<object>> rows, string fileName)
   {
      var outputFilePath = FileTool.PrepareOutputFilePath(fileName, outfolder);
      // FileMode.Create replaces a file that already has this path. The stream is closed before
      // the path is returned.
      using (var output = new FileStream(outputFilePath, FileMode.Create, FileAccess.Write))
         await reportingService.GenerateReportAsync(REPORTNAME_Csv, new Dictionary<string, object> { ["rows"] = rows }, output);
      return outputFilePath;
   }
}
