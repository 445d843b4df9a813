/*
 * Turns worker performance-and-pay records into report files in an output folder, in two layouts:
 * one row per worker with pay totals and a column pair per unit variant, or one row per work unit.
 * Create awaits CreateService and wraps the resulting service in a PerfReporter. RunReport then
 * sends a report name to PerfWorkerPayFlat or PerfWorkerPayItems. Each of those builds a model
 * whose "rows" entry is a list of rows, headers first, and streams the generated report into a new
 * file whose path it returns.
 */
using Dorrafen.Report;
using Dorrafen.Report.ReportTypes;
using System.Data.Common;
using System.Reflection;
using Yummy.List;
using Yummy.Picking;

namespace Yummy.Performance;

public class PerfReporter : IPerfReporter
{
    /// <summary>
    /// These names are the keys registered with the reporting service in CreateService and the only
    /// names RunReport accepts, so both sides stay in step through the constants.
    /// </summary>
    private const string REPORTNAME_Totals = "totals";
    private const string REPORTNAME_Items = "items";

    /// <summary>
    /// Folder handed to FileTool each time an output path is prepared.
    /// </summary>
    protected string outfolder;
    protected readonly string[] reportNames;
    protected readonly IReportingService reportingService;
    protected readonly Yummy.Logging.ILoggerFacade logger;

    public IEnumerable<string> ReportNames { get { return reportNames; } }

    public PerfReporter(string outputFolder, IReportingService reportingService, Yummy.Logging.ILoggerFacade logger)
    {
        this.outfolder = outputFolder;
        this.reportingService = reportingService;
        this.logger = logger;

        // Exposed through ReportNames in this order, totals first.
        reportNames = [
            REPORTNAME_Totals,
            REPORTNAME_Items
        ];
    }

    /// <summary>
    /// Creates the ReportingService for PerfReporter
    /// </summary>
    /// <returns>IReportingService</returns>
    public static async Task<IReportingService> CreateService()
    {
        var reportTypes = new List<IReportType>{
            new XmlReportType(),
            new CsvReportType(),
            new TextReportType()
        };
        // Each config registers one report name as NoScriptCsv; GenerateReportAsync is later
        // called with these same constants.
        var configs = new[] {
            // totals
            new ReportInfo.Builder().NoScriptCsv(REPORTNAME_Totals).Build(),
            // items
            new ReportInfo.Builder().NoScriptCsv(REPORTNAME_Items).Build()
        };
        // The executing assembly, the one holding this class, is passed to the service together
        // with the report types and configs.
        return await ReportingService.CreateAssemblyEmbedded(reportTypes, Assembly.GetExecutingAssembly(), configs);
    }

    public static async Task<IPerfReporter> Create(string outputFolder, Yummy.Logging.ILoggerFacade logger)
    {
        // Service creation is awaited first, so a reporter is only constructed once its service
        // exists.
        var reportingService = await CreateService();
        return new PerfReporter(
            outputFolder: outputFolder,
            reportingService: reportingService,
            logger: logger
        );
    }

    public Task<string?> RunReport(string reportName, IEnumerable<PerfWorkerPay> records, string fileName)
    {
        // A name other than the two constants throws NotImplementedException; null is returned
        // only for empty input.
        return reportName switch
        {
            REPORTNAME_Totals => PerfWorkerPayFlat(records, fileName),
            REPORTNAME_Items => PerfWorkerPayItems(records, fileName),
            _ => throw new NotImplementedException(),
        };
    }

    public async Task<string?> PerfWorkerPayFlat(IEnumerable<PerfWorkerPay> records, string fileName)
    {
        // Null or empty input returns null and creates no file.
        if (records == null || records.Count() == 0) { return null; }
        var data = ToCsvTotals(records);
        var outfile = Yummy.Reporter.FileTool.PrepareOutputFilePath(fileName, outfolder);
        // FileMode.Create overwrites any existing file at the path; the using block disposes the
        // stream after the report is awaited, so the file is closed before its path is returned.
        using (FileStream output = new FileStream(outfile, FileMode.Create, FileAccess.Write))
        {
            await reportingService.GenerateReportAsync(
                reportName: REPORTNAME_Totals,
                data: data,
                output: output
            );
        }

        return outfile;
    }

    public async Task<string?> PerfWorkerPayItems(IEnumerable<PerfWorkerPay> records, string fileName)
    {
        // Follows the same flow as PerfWorkerPayFlat, differing only in the model builder and the
        // report name.
        if (records == null || records.Count() == 0) { return null; }
        var data = ToCsvItems(records);
        var outfile = Yummy.Reporter.FileTool.PrepareOutputFilePath(fileName, outfolder);
        using (FileStream output = new FileStream(outfile, FileMode.Create, FileAccess.Write))
        {
            await reportingService.GenerateReportAsync(
                reportName: REPORTNAME_Items,
                data: data,
                output: output
            );
        }

        return outfile;
    }

    public static IDictionary<string, object> ToCsvTotals(IEnumerable<PerfWorkerPay> records)
    {
#pragma warning disable IDE0305 // Simplify collection initialization
        // Builds the produce columns: one per distinct division, activity, unit name and payable
        // variant across all division, location and activity groups, so the same unit worked at
        // two locations of one division and activity gets one pair of columns.
        var variants = records
            .Select(r => r.Perf)
            .GroupBy(p => {
                // The grouping key includes location, so each group is one division, location and
                // activity combination.
                var session = p.GetSession();
                return new { session.DivisionCode, session.DivisionName, session.LocationId, session.LocationName, session.ActivityId, session.ActivityName };
            })
            .Select(a => new TimelessHighLevelSession(
                DivisionCode: a.Key.DivisionCode,
                DivisionName: a.Key.DivisionName,
                LocationId: a.Key.LocationId,
                LocationName: a.Key.LocationName,
                ActivityId: a.Key.ActivityId,
                ActivityName: a.Key.ActivityName,
                PerfWorkers: a))
            .ToList()
            .SelectMany(s => {
                return s.PerfWorkers
                    .SelectMany(p => p.WorkUnits)
                    .GroupBy(u => new UnitRecord(s.DivisionCode, s.DivisionName, s.ActivityId, s.ActivityName, u.UnitName, u.PayableVariantName))
                    .Select(a => a.Key);
            })
            .Distinct();
        // headers
        var headers = new List<object?>();
        headers.Add("Date");
        headers.Add("ID");
        headers.Add("Employee Name");
        headers.Add("Pay");
        headers.Add("Hours");
        headers.Add("$/hr");
        headers.Add("Items/hr");
        headers.Add("Top Up");
        headers.Add("Score");
        headers.Add("Experience");
        // The Rubbish column appears only when at least one record is a picker; each row repeats
        // the same test, so a row has the cell whenever the header does.
        if (records.Any(a => a.Perf is PerfPicker))
        {
            headers.Add("Rubbish");
        }
        foreach (var variant in variants)
        {
            // For variant Full, unit Bin, activity Pick and division D1 this gives the pluralised
            // variant name followed by "(Bin-Pick-D1)", then "Pay (Bin)".
            headers.Add($"{PunnetType.Pluralise(variant.PayableVariantName)} ({variant.UnitName}-{variant.ActivityName}-{variant.DivisionCode})");
            headers.Add($"Pay ({variant.UnitName})");
        }
        // Employer is the last column, after all variant pairs, matching the last cell each row
        // adds.
        headers.Add("Employer");
        // data
        var data = new List<object?>();
        data.Add(headers);
        foreach (PerfWorkerPay record in records)
        {
            // The date is formatted dd/MM/yyyy and is null when GetSession returns null; numbers
            // are rounded to two places, and a missing PayPerHour or ProductivityScore leaves a
            // null cell.
            var row = new List<object?>
            {
                record.Perf.GetSession()?.WorkDate.ToString("dd/MM/yyyy"),
                record.Perf.EmployeeId,
                record.Perf.EmployeeName,
                // totals
                Math.Round(record.Pay, 2),
                // performance
                Math.Round(record.Perf.HoursWorked, 2),
                record.PayPerHour.HasValue ? Math.Round(record.PayPerHour.Value, 2) : null,
                Math.Round(record.Perf.UnitsPerHour, 2),
                Math.Round(record.TopUp, 2),
                record.Perf.ProductivityScore.HasValue ? Math.Round(record.Perf.ProductivityScore.Value, 2) : null,
                record.Perf.Experience
            };
            var perf = record.Perf;
            if (records.Any(a => a.Perf is PerfPicker))
            {
                var pickPerf = perf as PerfPicker;
                if(pickPerf != null)
                {
                    object? rubbish = pickPerf.RubbishRatio.HasValue ? Math.Round(pickPerf.RubbishRatio.Value, 2) : null;
                    row.Add(rubbish);
                }
                else
                {
                    // A non-picker gets an empty string so later cells stay under their headers;
                    // with one picker and one other worker, both rows carry a Rubbish cell and the
                    // second is blank.
                    row.Add("");
                }
            }
            // Data cells follow the same order as the headers built from variants, so each row
            // stays aligned with its columns. Matching is on division, activity, unit name and
            // variant name, so each column counts only work done in its own group.
            var perfSession = perf.GetSession();
            foreach (var variant in variants)
            {
                // A worker in division D1 and activity A gets zero quantity and zero pay in every
                // column that belongs to another division or activity.
                var inGroup = perfSession.DivisionCode == variant.DivisionCode && perfSession.ActivityId == variant.ActivityId;
                var slices = perf.WorkUnits.Where(pu => inGroup && pu.UnitName == variant.UnitName && pu.PayableVariantName == variant.PayableVariantName);
                // All matching slices are summed: two Bin/Full units with quantities 4 and 6 give
                // 10, and no match gives 0. Unlike the cells above, these sums are not rounded.
                row.Add(slices.Sum(f => f.PayableQty));
                row.Add(slices.Sum(f => f.Pay));
            }
            row.Add(record.Perf.EmployerName);
            data.Add(row);
        }
#pragma warning restore IDE0305 // Simplify collection initialization
        // The report layer receives the rows under the key "rows", and the header list is the
        // first entry.
        var model = new Dictionary<string, object>();
        model["rows"] = data;
        return model;
    }

    public static IDictionary<string, object> ToCsvItems(IEnumerable<PerfWorkerPay> records)
    {
        // In this report pay per hour comes from a fresh PerfWorkerPay computed with this
        // calculator, not from the record's own PayPerHour.
        var calculator = new HortAward2022();
        var model = new Dictionary<string, object>();
        var headers = new List<object?>();
        headers.Add("WorkDate");
        headers.Add("ID");
        headers.Add("Employee Name");
        headers.Add("Crop");
        headers.Add("Location");
        headers.Add("Activity");
        headers.Add("Unit");
        headers.Add("Qty");
        headers.Add("Measurement");
        headers.Add("Rate");
        headers.Add("Pay");
        headers.Add("Hours");
        headers.Add("$/hr");
        headers.Add("Qty/hr");
        headers.Add("Score");
        headers.Add("Experience");
        var data = new List<object?>();
        data.Add(headers);
        foreach (var record in records)
        {
            IPerfWorker perf = record.Perf;
            var recalc = new PerfWorkerPay(perf, calculator);
            var session = perf.GetSession();
            // Per-worker figures go only on the worker's first unit row, and later rows get empty
            // strings. A worker with three units gives three rows with hours on the first only; a
            // worker with no units adds no rows.
            var first = true;
            foreach (var unit in perf.WorkUnits)
            {
                var row = new List<object?>();
                row.Add(session.WorkDate.ToString("dd/MM/yyyy"));
                row.Add(record.Perf.EmployeeId);
                row.Add(record.Perf.EmployeeName);
                // The Crop column holds the session's division code.
                row.Add(session.DivisionCode);
                row.Add(session.LocationName);
                row.Add(session.ActivityName);
                row.Add(unit.UnitName);
                row.Add(unit.PayableQty);
                row.Add(unit.PayableVariantName);
                row.Add(unit.Rate);
                row.Add(unit.Pay);
                // Hours, rates and quantities in this report are written unrounded.
                row.Add(first ? perf.HoursWorked : "");
                row.Add(first ? recalc.PayPerHour : "");
                row.Add(first ? perf.UnitsPerHour : "");
                row.Add(first ? perf.ProductivityScore : "");
                row.Add(first ? perf.Experience : "");
                data.Add(row);
                first = false;
            }
        }
        model["rows"] = data;
        return model;
    }
}
