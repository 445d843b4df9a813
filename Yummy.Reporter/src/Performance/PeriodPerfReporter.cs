/*
 * Writes CSV reports of worker pay and performance over a date period. A reporting service is
 * built with XML, CSV and text report types and a single report registered as "csv", and Create
 * wires that service into a new instance. Callers set the period through SetPeriod or the
 * properties, then call RunReport with a report name. RunReport picks one of three generators.
 * Each generator turns the records into a dictionary whose "rows" entry is a list of rows, with
 * the header row first. It then streams that data through the service into a file in the output
 * folder and returns the file path, or null when there are no records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Dorrafen.Report;
using Dorrafen.Report.ReportTypes;
using Yummy.List;
using Yummy.Logging;
using Yummy.Reporter;
using Yummy.Types;

namespace Yummy.Performance;
public class PeriodPerfReporter : IPerfReporter
{
    private const string REPORTNAME_Totals = "totals";
    private const string REPORTNAME_Items = "items";
    private const string REPORTNAME_Daily = "daily";
    protected string outfolder;
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }
    protected readonly IReportingService reportingService;
    protected readonly ILoggerFacade logger;
    protected readonly string[] reportNames;

    /// <summary>
    /// The keys RunReport accepts. They match the switch arms exactly, case-sensitively.
    /// </summary>
    public IEnumerable<string> ReportNames { get; } =
        [REPORTNAME_Totals, REPORTNAME_Items, REPORTNAME_Daily];

    public PeriodPerfReporter(string outputFolder, IReportingService reportingService, ILoggerFacade logger)
    {
        this.outfolder = outputFolder;
        this.reportingService = reportingService;
        this.logger = logger;
    }

    /// <summary>
    /// Only one report, named "csv", is registered here. Every generator passes that same name to
    /// GenerateReportAsync, so renaming it here requires changing those calls too.
    /// </summary>
    public static async Task<IReportingService> CreateService()
    {
        var types = new List<IReportType>
        {
            new XmlReportType(),
            new CsvReportType(),
            new TextReportType()
        };
        var reports = new[]
        {
            new ReportInfo.Builder().NoScriptCsv("csv").Build()
        };
        return await ReportingService.CreateAssemblyEmbedded(
            types, Assembly.GetExecutingAssembly(), reports);
    }

    public static async Task<PeriodPerfReporter> Create(string outputFolder, ILoggerFacade logger)
    {
        var service = await CreateService();
        return new PeriodPerfReporter(outputFolder, service, logger);
    }

    /// <summary>
    /// Only the totals report writes these dates into its rows. The other two receive them but do
    /// not use them.
    /// </summary>
    public void SetPeriod(IDateRange range)
    {
        PeriodStart = range.StartDate;
        PeriodEnd = range.EndDate;
    }

    /// <summary>
    /// The method is not async, so an unknown name throws NotImplementedException straight to the
    /// caller instead of returning a faulted task.
    /// </summary>
    public Task<string?> RunReport(string reportName, IEnumerable<PerfWorkerPay> records, string fileName)
    {
        var task = reportName switch
        {
            REPORTNAME_Totals => PerfWorkerPayPeriodFlat(records, fileName),
            REPORTNAME_Items => PerfWorkerPayPeriodItems(records, fileName),
            REPORTNAME_Daily => PerfWorkerPayPeriodDaily(records, fileName),
            _ => throw new NotImplementedException()
        };
        return task;
    }

    public async Task<string?> PerfWorkerPayPeriodFlat(IEnumerable<PerfWorkerPay> records, string fileName)
    {
        // Null or empty input returns null before any file is created or truncated.
        if (records is null || records.Count() == 0) return null;
        // ToCsvFlatPeriodTotals casts every Perf to PerfWorkerPeriod. This check turns a would-be
        // InvalidCastException into a clear ArgumentException.
        if (!records.All((r) => r.Perf is PerfWorkerPeriod)) throw new ArgumentException("records must be based on PerfWorkerPeriod");

        var reportData = ToCsvFlatPeriodTotals(records, PeriodStart, PeriodEnd);
        // FileMode.Create overwrites any existing file at the prepared path.
        var outputfile = FileTool.PrepareOutputFilePath(fileName, outfolder);
        using (var output = new FileStream(outputfile, FileMode.Create, FileAccess.Write))
        {
            await reportingService.GenerateReportAsync("csv", reportData, output, null, true);
        }
        return outputfile;
    }

    public async Task<string?> PerfWorkerPayPeriodItems(IEnumerable<PerfWorkerPay> records, string fileName)
    {
        if (records is null || records.Count() == 0) return null;
        // ToCsvItemsPeriod also casts each Perf to PerfWorkerPeriod, so the same guard applies.
        if (!records.All((r) => r.Perf is PerfWorkerPeriod)) throw new ArgumentException("records must be based on PerfWorkerPeriod");

        var reportData = ToCsvItemsPeriod(records, PeriodStart, PeriodEnd);
        var outputfile = FileTool.PrepareOutputFilePath(fileName, outfolder);
        using (var output = new FileStream(outputfile, FileMode.Create, FileAccess.Write))
        {
            await reportingService.GenerateReportAsync("csv", reportData, output, null, true);
        }
        return outputfile;
    }

    public async Task<string?> PerfWorkerPayPeriodDaily(IEnumerable<PerfWorkerPay> records, string fileName)
    {
        // There is no PerfWorkerPeriod check here because ToCsvFlatSessionsPay reads each record's
        // Perf directly as one session, using GetSession and WorkUnits.
        if (records is null || records.Count() == 0) return null;

        var reportData = ToCsvFlatSessionsPay(records, PeriodStart, PeriodEnd);
        var outputfile = FileTool.PrepareOutputFilePath(fileName, outfolder);
        using (var output = new FileStream(outputfile, FileMode.Create, FileAccess.Write))
        {
            await reportingService.GenerateReportAsync("csv", reportData, output, null, true);
        }
        return outputfile;
    }

    /// <summary>
    /// Builds one row per record. It has fixed columns plus a quantity/pay column pair for every
    /// distinct unit found across all records.
    /// </summary>
    private static IDictionary<string, object> ToCsvFlatPeriodTotals(IEnumerable<PerfWorkerPay> records, DateTime periodStart, DateTime periodEnd)
    {   // Find units
        // This flattens every per-session worker from every period and groups the workers by their
        // session's division, location and activity. It then takes the distinct unit keys in each
        // group. Location is part of the grouping but not of UnitRecord, so the same division,
        // activity, unit and variant found at two locations becomes one column once Distinct
        // merges them by UnitRecord equality. The query is deferred, so it runs again in each
        // foreach below.
        var uvlist = records
            .SelectMany(r => ((PerfWorkerPeriod)r.Perf).PerfWorkers)
            .GroupBy(p => new
            {
                p.GetSession().DivisionCode,
                p.GetSession().DivisionName,
                p.GetSession().LocationId,
                p.GetSession().LocationName,
                p.GetSession().ActivityId,
                p.GetSession().ActivityName
            })
            .Select(a => new TimelessHighLevelSession(
                a.Key.DivisionCode, a.Key.DivisionName,
                a.Key.LocationId, a.Key.LocationName,
                a.Key.ActivityId, a.Key.ActivityName,
                a))
            .ToList()
            .SelectMany(s =>
            {
                return s.PerfWorkers
                    .SelectMany(p => p.WorkUnits)
                    .GroupBy(u => new UnitRecord(s.DivisionCode, s.DivisionName, s.ActivityId, s.ActivityName, u.UnitName, u.PayableVariantName))
                    .Select(a => a.Key);
            })
            .Distinct();
        var returnval = new Dictionary<string, object>();
        var rows = new List<object>();
        var header = new List<object>();
        header.Add("Period start");
        header.Add("Period end");
        header.Add("ID");
        header.Add("Employee Name");
        header.Add("Pay");
        header.Add("Hours");
        header.Add("$/hr");
        header.Add("Top up");
        header.Add("Score");
        foreach (var u in uvlist)
        {
            // Each unit gets a quantity column and then a pay column. For example, variant "Bin",
            // unit "Apple", activity "Pick" and division "AP" give the headers "<pluralised Bin>
            // (Apple-Pick-AP)" and "Pay (Apple)".
            header.Add($"{PunnetType.Pluralise(u.PayableVariantName)} ({u.UnitName}-{u.ActivityName}-{u.DivisionCode})");
            header.Add($"Pay ({u.UnitName})");
        }
        header.Add("Employer");

        rows.Add(header);
        foreach (var r in records)
        {
            var rec = new List<object>();
            rec.Add(periodStart.ToString("dd/MM/yyyy"));
            rec.Add(periodEnd.ToString("dd/MM/yyyy"));
            rec.Add(r.Perf.EmployeeId);
            rec.Add(r.Perf.EmployeeName);
            rec.Add(r.Pay);
            rec.Add(r.Perf.HoursWorked);
            rec.Add(r.PayPerHour);
            // Hourly-paid workers get a null top-up cell instead of a value.
            rec.Add(r.Perf.IsPaidHourly ? null : r.TopUp);
            rec.Add(r.Perf.ProductivityScore);
            var workers = ((PerfWorkerPeriod)r.Perf).PerfWorkers;
            foreach (var u in uvlist)
            {
                // This matches sessions on division and activity only, so quantities and pay from
                // different locations add into the same column. When the worker has nothing for a
                // unit, both sums are 0.
                var units = workers
                    .Where(p =>
                    {
                        var session = p.GetSession();
                        return session.DivisionCode == u.DivisionCode && session.ActivityId == u.ActivityId;
                    })
                    .SelectMany(p => p.WorkUnits.Where(pu => pu.UnitName == u.UnitName && pu.PayableVariantName == u.PayableVariantName));

                rec.Add(units.Sum(f => f.PayableQty));
                rec.Add(units.Sum(f => f.Pay));
            }
            rec.Add(r.Perf.EmployerName);
            rows.Add(rec);
        }
        returnval["rows"] = rows;
        return returnval;
    }
    /// <summary>
    /// Writes one row per work unit per session. A session with no units gets one "Hourly wage" row
    /// instead. The period dates are not used.
    /// </summary>
    private static IDictionary<string, object> ToCsvItemsPeriod(IEnumerable<PerfWorkerPay> records, DateTime periodStart, DateTime periodEnd)
    {
        // A single calculator is shared by all sessions to compute each session's pay per hour.
        var calc = new HortAward2022();
        var returnval = new Dictionary<string, object>();
        var rows = new List<object>();
        var header = new List<object>();
        header.Add("WorkDate");
        header.Add("ID");
        header.Add("Employee Name");
        header.Add("Crop");
        header.Add("Location");
        header.Add("Activity");
        header.Add("Unit");
        header.Add("Qty");
        header.Add("Measurement");
        header.Add("Rate");
        header.Add("Pay");
        header.Add("Hours");
        header.Add("$/hr");
        header.Add("Qty/hr");
        header.Add("Score");

        rows.Add(header);

        foreach (var w in records)
        {
            var workers = ((PerfWorkerPeriod)w.Perf).PerfWorkers;
            foreach (var p in workers)
            {
                // Wraps each individual session, not the whole period, so PayPerHour reflects that
                // session alone.
                var perf = new PerfWorkerPay(p, calc);
                var session = p.GetSession();
                // Hours, $/hr, Qty/hr and Score belong to the session, not to a unit. They are
                // filled only on the session's first unit row and left blank on later ones, so
                // each session's hours appear once in the column.
                bool fHours = true;

                foreach (var u in p.WorkUnits)
                {
                    var rec = new List<object>();
                    rec.Add(session.WorkDate.ToString("dd/MM/yyyy"));
                    rec.Add(w.Perf.EmployeeId);
                    rec.Add(w.Perf.EmployeeName);
                    rec.Add(session.DivisionCode);
                    rec.Add(session.LocationName);
                    rec.Add(session.ActivityName);
                    rec.Add(u.UnitName);
                    // The quantity is rounded to 4 decimal places before DecimalFix.Normalize is
                    // applied.
                    rec.Add(DecimalFix.Normalize(Math.Round(u.PayableQty, 4)));
                    rec.Add(u.PayableVariantName);
                    // A unit without a rate gives a null cell, not zero.
                    rec.Add(u.Rate == null ? null : DecimalFix.Normalize(Math.Round(u.Rate.Value, 4)));
                    rec.Add(Math.Round(u.Pay, 2));
                    rec.Add(fHours ? Math.Round(p.HoursWorked, 2) : "");
                    rec.Add(fHours && perf.PayPerHour.HasValue ? Math.Round(perf.PayPerHour.Value, 2) : "");
                    rec.Add(fHours ? Math.Round(p.UnitsPerHour, 2) : "");
                    rec.Add(fHours && p.ProductivityScore.HasValue? Math.Round(p.ProductivityScore.Value, 3) : "");
                    rows.Add(rec);
                    fHours = false;
                }
                // Here hours stand in as the quantity, the hourly rate as the rate and PayIfHourly
                // as the pay. These values are written unrounded, unlike the unit rows.
                if (p.WorkUnits.Length == 0)
                {
                    var rec = new List<object>();
                    rec.Add(session.WorkDate.ToString("dd/MM/yyyy"));
                    rec.Add(w.Perf.EmployeeId);
                    rec.Add(w.Perf.EmployeeName);
                    rec.Add(session.DivisionCode);
                    rec.Add(session.LocationName);
                    rec.Add(session.ActivityName);
                    rec.Add("Hourly wage");
                    rec.Add(p.HoursWorked);
                    rec.Add("hours");
                    rec.Add(p.PayRateHourly);
                    rec.Add(p.PayIfHourly);
                    rec.Add(p.HoursWorked);
                    rec.Add(perf.PayPerHour);
                    rec.Add("");
                    rec.Add("");
                    rows.Add(rec);
                }
            }
        }
        returnval["rows"] = rows;
        return returnval;
    }

    /// <summary>
    /// Treats each record's Perf as a single session and writes one row per record. Rate columns
    /// for every unit come first, then quantity columns, then pay totals.
    /// </summary>
    private static IDictionary<string, object> ToCsvFlatSessionsPay(IEnumerable<PerfWorkerPay> records, DateTime periodStart, DateTime periodEnd)
    {   // Find units
        // Same unit discovery as the totals report, but grouped over the records' own sessions.
        // The ordering by division name and unit name applies only inside each group. Across
        // groups, columns follow the order in which the groups first appear.
        var uvlist = records
            .Select(r => r.Perf)
            .GroupBy(p => new
            {
                p.GetSession().DivisionCode,
                p.GetSession().DivisionName,
                p.GetSession().LocationId,
                p.GetSession().LocationName,
                p.GetSession().ActivityId,
                p.GetSession().ActivityName
            })
            .Select(a => new TimelessHighLevelSession(
                a.Key.DivisionCode, a.Key.DivisionName,
                a.Key.LocationId, a.Key.LocationName,
                a.Key.ActivityId, a.Key.ActivityName,
                a))
            .ToList()
            .SelectMany(s =>
            {
                return s.PerfWorkers
                    .SelectMany(p => p.WorkUnits)
                    .GroupBy(u => new UnitRecord(s.DivisionCode, s.DivisionName, s.ActivityId, s.ActivityName, u.UnitName, u.PayableVariantName))
                    .Select(a => a.Key)
                    .OrderBy(a => a.DivisionName)
                    .ThenBy(a => a.UnitName);
            })
            .Distinct();
        var returnval = new Dictionary<string, object>();
        var rows = new List<object>();
        var header = new List<object>();
        header.Add("ID");
        header.Add("Name");
        header.Add("Date");
        header.Add("Piece/Hrly");
        // The rate headers and the quantity headers both iterate uvlist, so the two blocks list
        // units in the same order as the row loops below.
        foreach (var u in uvlist)
        {
            header.Add($"Rate {u.UnitName} ({u.PayableVariantName})");
        }
        foreach (var u in uvlist)
        {
            header.Add($"Qty {u.UnitName}");
        }
        header.Add("Subtotal/piece pay");
        header.Add("Hours");
        header.Add("Hourly rate");
        header.Add("Hourly pay");
        header.Add("Top Up");
        header.Add("Total");
        header.Add("Task");
        header.Add("Location");
        header.Add("Employer");
        rows.Add(header);

        foreach (var r in records)
        {
            var rec = new List<object>();
            rec.Add(r.Perf.EmployeeId);
            rec.Add(r.Perf.EmployeeName);
            rec.Add(r.Perf.GetSession()?.WorkDate.ToString("dd/MM/yyyy"));
            rec.Add(r.Perf.IsPaidHourly ? "hourly" : "piece");
            var w = r.Perf;
            foreach (var u in uvlist)
            {
                // The division and activity test depends only on the session, so a unit matches
                // only in sessions of its own division and activity. If a session holds several
                // units with the same name and variant, only the first one is shown.
                var unit = w.WorkUnits.FirstOrDefault(pu => pu.UnitName == u.UnitName && 
                    w.GetSession().DivisionCode == u.DivisionCode && 
                    w.GetSession().ActivityId == u.ActivityId &&
                    pu.PayableVariantName == u.PayableVariantName);
                rec.Add(unit == null ? "" : unit.Rate);
            };
            foreach (var u in uvlist)
            {
                var unit = w.WorkUnits.FirstOrDefault(pu => pu.UnitName == u.UnitName && 
                    w.GetSession().DivisionCode == u.DivisionCode && 
                    w.GetSession().ActivityId == u.ActivityId &&
                    pu.PayableVariantName == u.PayableVariantName);
                rec.Add(unit == null ? null : DecimalFix.Normalize(Math.Round(unit.PayableQty, 4)));
            }
            // Both piece-rate pay and hourly pay are always written. The Total column is the
            // record's actual Pay.
            rec.Add(Math.Round(r.Perf.PayIfPieceRate, 2));
            rec.Add(Math.Round(r.Perf.HoursWorked, 2));
            rec.Add(r.PayPerHour.HasValue ? Math.Round(r.PayPerHour.Value, 2) : null);
            rec.Add(Math.Round(r.Perf.PayIfHourly, 2));
            // Hourly-paid sessions get a null top-up. Piece-rate sessions get the top-up rounded
            // to cents.
            rec.Add(r.Perf.IsPaidHourly ? null : Math.Round(r.TopUp, 2));
            rec.Add(Math.Round(r.Pay, 2));
            rec.Add(r.Perf.GetSession().ActivityName);
            rec.Add(r.Perf.GetSession().LocationName);
            rec.Add(r.Perf.EmployerName);
            rows.Add(rec);
        }
        returnval["rows"] = rows;
        return returnval;
    }
}
