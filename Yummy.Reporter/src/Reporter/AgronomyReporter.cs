/*
 * Turns per-day field pick records into a CSV report file. Create first builds a reporting service
 * from the two CSV report infos that ComposeReportInfos lists, then wraps that service with an
 * output folder and a logger. FieldKgs later lays out header and data rows under a "rows" key,
 * gets a file path that does not yet exist from FileTool, and streams the generated report into
 * that file. The folder, service and logger set at construction are the only state, and every
 * FieldKgs call shares them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Dorrafen.Report;
using Yummy.Agronomy;
using Yummy.Logging;

namespace Yummy.Reporter;

public class AgronomyReporter
{
    private const string REPORTNAME_FieldKgsWeekly = "Field Kgs Weekly";
    private const string REPORTNAME_FieldKgsDaily = "Field Kgs Daily";

    protected string outfolder;
    protected readonly IReportingService reportingService;
    protected readonly ILoggerFacade logger;

    public AgronomyReporter(string outputFolder, IReportingService reportingService, ILoggerFacade logger)
    {
        outfolder = outputFolder;
        this.reportingService = reportingService;
        this.logger = logger;
    }
    
    public static async Task<IReportingService> CreateService()
    {
        // Each tuple pairs a report's info with its report type; both entries share one
        // CsvReportType instance, so Distinct hands the service a single type while both infos are
        // still registered.
        var reportAssockList = ComposeReportInfos();

        return await Dorrafen.Report.ReportingService.CreateAssemblyEmbedded(
            reportAssockList.Select(a => a.Item2).Distinct().ToArray(),
            Assembly.GetExecutingAssembly(),
            reportAssockList.Select(a => a.Item1).ToArray()
            );
    }
    
    
    public static async Task<AgronomyReporter> Create(string outputFolder, ILoggerFacade logger)
    {
        IReportingService service = await CreateService();
        return new AgronomyReporter(outputFolder, service, logger);
    }

    /// <summary>
    /// Returns null without writing anything when records is null or empty; otherwise returns the
    /// path of the file it wrote.
    /// </summary>
    public async Task<string> FieldKgs(IEnumerable<PickedFieldsDay> records, string preferredFilename)
    {
        if (records == null || records.Count() == 0)
            return null;
        Dictionary<string, object> data = new Dictionary<string, object>();
        List<object> rows = new List<object>();

        var headerrow1 = new List<object>();
        headerrow1.Add("Date");
        // Column headers come only from the first record, so data rows line up with them only when
        // every record lists the same fields in the same order.
        var firstRecord = records.FirstOrDefault();
        if (firstRecord != null)
        {
            // Each field takes two columns: its name over a blank cell here, with Packable and
            // Rubbish beneath them in the second header row.
            foreach (var fld in firstRecord.PickFields)
            {
                headerrow1.Add(fld.Field.DisplayName);
                headerrow1.Add("");
            }
        }

        rows.Add(headerrow1);

        var headerrow2 = new List<string>();
        headerrow2.Add("");
        if (firstRecord != null)
        {
            foreach (var fld in firstRecord.PickFields)
            {
                headerrow2.Add("Packable");
                headerrow2.Add("Rubbish");
            }
        }

        rows.Add(headerrow2);

        foreach (PickedFieldsDay record in records)
        {
            var row = new List<object>();
            row.Add(record.WorkDate.ToString("yyyy-MM-dd"));
            foreach (var fld in record.PickFields)
            {
                // Packable is picked minus rubbish: a field with 120 picked and 20 rubbish gives
                // the cells 100 and 20.
                row.Add(fld.PickedWeight - fld.RubbishWeight);
                row.Add(fld.RubbishWeight);
            }

            rows.Add(row);
        }

        data.Add("rows", rows);

        // The returned path does not exist yet, so FileMode.Create starts a new file rather than
        // replacing an earlier report.
        var outputFilePath = FileTool.PrepareOutputFilePath(preferredFilename, outfolder);

        using (var outstream = new FileStream(outputFilePath, FileMode.Create, FileAccess.Write))
        {
            await reportingService.GenerateReportAsync(
                REPORTNAME_FieldKgsWeekly,
                data,
                outstream,
                null,
                true);
        }

        return outputFilePath;
    }

    protected static IEnumerable<(ReportInfo, IReportType)> ComposeReportInfos()
    {
        var csvReportType = new Dorrafen.Report.ReportTypes.CsvReportType();
        var fieldWeekInfo = new ReportInfo(REPORTNAME_FieldKgsWeekly, csvReportType.Name, "PassThrough");
        var fieldDayInfo = new ReportInfo(REPORTNAME_FieldKgsDaily, csvReportType.Name, "PassThrough");
        return new (ReportInfo, IReportType)[]
        {
            (fieldWeekInfo, csvReportType),
            (fieldDayInfo, csvReportType),
        };
    }
}
