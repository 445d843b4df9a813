/*
 * Turns per-worker performance records into CSV reports and writes each one to a file in the
 * output folder. RunReport maps a report name to one of the Perf* methods. Each of those returns
 * null for null or empty input. Otherwise it builds a dictionary whose "rows" list starts with a
 * heading row, streams it through the reporting service's "csv" report into a newly created file,
 * and returns that file's path. The history and block reports first load blocks and cultivars so
 * they can resolve the blocks active on the first record's start date. Create and CreateNoPay
 * build the reporting service and choose which report names are offered.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;
using Yummy.Picking;
using Dorrafen.Report;
using Dorrafen.Report.ReportTypes;
using Yummy.Logging;
using Yummy.List;
using Yummy.Agronomy;
using Yummy.Reporter;
using System.Reflection;
using System.IO;

namespace Yummy.Performance
{
	/// <summary>
	/// Has async methods for doing the generating of performance reports.
	/// </summary>
	public class PickPerfReporter : IPerfReporter
	{
		/// <summary>
		/// The constructor always assigns one of its two lists over this value, so the names
		/// callers see depend on showPayReports.
		/// </summary>
		public IEnumerable<string> ReportNames { get; } = new List<string>()
		{
			REPORTNAME_Totals,
			REPORTNAME_TotalsAndPay,
			REPORTNAME_Kgs,
			REPORTNAME_Containers,
			REPORTNAME_Items,
			REPORTNAME_History,
		};

		/// <summary>
		/// These strings are both the names shown to callers and the keys RunReport switches on, so
		/// changing one text changes both.
		/// </summary>
		private const string REPORTNAME_Totals = "Totals";
		private const string REPORTNAME_TotalsAndPay = "Totals & Pay";
		private const string REPORTNAME_Containers = "Containers";
		private const string REPORTNAME_Kgs = "Kgs";
		private const string REPORTNAME_BlockKgs = "Block Kgs";
		private const string REPORTNAME_BlockContainers = "Block Containers";
		private const string REPORTNAME_Items = "Items";
		private const string REPORTNAME_History = "History";

		/// <summary>
		/// The folder handed to FileTool.PrepareOutputFilePath for every report file this class
		/// writes.
		/// </summary>
		protected string outfolder;
		protected readonly IReportingService reportingService;
		protected readonly ILoggerFacade logger;
		private readonly IBasicQuery<Block, int> blockQuery;
		private readonly ICultivarQuery cultQuery;

		public PickPerfReporter(
			string outputFolder,
			IReportingService reportingService,
			ILoggerFacade logger,
			ICultivarQuery cultQuery,
			IBasicQuery<Block, int> blockQuery,
			bool showPayReports = true)
		{
			this.outfolder = outputFolder;
			this.reportingService = reportingService;
			this.logger = logger;
			this.blockQuery = blockQuery;
			this.cultQuery = cultQuery;

			// With pay reports, the list adds "Totals & Pay" and "Items" to the six names both
			// lists share, including the two block reports.
			if (showPayReports)
			{
				ReportNames = new List<string>()
				{
					REPORTNAME_Totals,
					REPORTNAME_TotalsAndPay,
					REPORTNAME_Kgs,
					REPORTNAME_Containers,
					REPORTNAME_BlockKgs,
					REPORTNAME_BlockContainers,
					REPORTNAME_Items,
					REPORTNAME_History,
				};
			}
			else
			{
				ReportNames = new List<string>()
				{
					REPORTNAME_Totals,
					REPORTNAME_Kgs,
					REPORTNAME_Containers,
					REPORTNAME_BlockKgs,
					REPORTNAME_BlockContainers,
					REPORTNAME_History,
				};
			}
		}

		/// <summary>
		/// Registers XML, CSV and text report types and a single report keyed "csv", with its
		/// resources taken from the executing assembly. Every generating method below asks for the
		/// "csv" key, so that key and this registration must match.
		/// </summary>
		public static async Task<IReportingService> CreateService()
		{
			var reportTypes = new List<IReportType>()
			{
				new XmlReportType(),
				new CsvReportType(),
				new TextReportType(),
			};

			var reports = new ReportInfo[]
			{
				new ReportInfo.Builder().NoScriptCsv("csv", null).Build(),
			};

			return await ReportingService.CreateAssemblyEmbedded(reportTypes, Assembly.GetExecutingAssembly(), reports, null);
		}

		/// <summary>
		/// Builds its own reporting service and offers the full list of report names, pay reports
		/// included.
		/// </summary>
		public static async Task<IPerfReporter> Create(string outputFolder,
			ILoggerFacade logger,
			ICultivarQuery cultQuery,
			IBasicQuery<Block, int> blockQuery)
		{
			var reportingService = await CreateService();

			return new PickPerfReporter(outputFolder, reportingService, logger, cultQuery, blockQuery);
		}

		/// <summary>
		/// Same as Create, but passes showPayReports false, so the pay and item reports are left
		/// out of ReportNames.
		/// </summary>
		public static async Task<IPerfReporter> CreateNoPay(string outputFolder,
			ILoggerFacade logger,
			ICultivarQuery cultQuery,
			IBasicQuery<Block, int> blockQuery)
		{
			var reportingService = await CreateService();

			return new PickPerfReporter(outputFolder, reportingService, logger, cultQuery, blockQuery, false);
		}

		/// <summary>
		/// The switch covers all eight constants, whether or not the name is in the current
		/// ReportNames. Any other name throws NotImplementedException rather than returning null.
		/// </summary>
		public Task<string?> RunReport(string reportName, IEnumerable<PerfWorkerPay> records, string fileName)
		{
			switch (reportName)
			{
				case REPORTNAME_Totals:
					// The three flags select the Kgs, container and pay column groups in
					// ToCsvTotals, so Totals shows both kgs and containers but no pay.
					return PerfWorkerPayFlat(records, fileName, true, true, false);
				case REPORTNAME_TotalsAndPay:
					return PerfWorkerPayFlat(records, fileName, true, true, true);
				case REPORTNAME_Kgs:
					return PerfWorkerPayFlat(records, fileName, true, false, false);
				case REPORTNAME_Containers:
					return PerfWorkerPayFlat(records, fileName, false, true, false);
				case REPORTNAME_BlockKgs:
					return PerfWorkerBlock(records, fileName, true);
				case REPORTNAME_BlockContainers:
					return PerfWorkerBlock(records, fileName, false);
				case REPORTNAME_Items:
					return PerfWorkerPayItems(records, fileName);
				case REPORTNAME_History:
					return PerfWorkerPayHistory(records, fileName);
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Counting enumerates the records once before ToCsvTotals enumerates them again, so
		/// callers should pass a materialised collection. FileMode.Create overwrites any existing
		/// file at the prepared path.
		/// </summary>
		public async Task<string?> PerfWorkerPayFlat(IEnumerable<PerfWorkerPay> records, string fileName, bool doKgs, bool doContainers, bool doPay)
		{
			if (records == null || records.Count() == 0)
			{
				return null;
			}

			var data = ToCsvTotals(records, doKgs, doContainers, doPay);
			var prepFilePath = FileTool.PrepareOutputFilePath(fileName, this.outfolder, null);
			using (var output = new FileStream(prepFilePath, FileMode.Create, FileAccess.Write))
			{
				await reportingService.GenerateReportAsync("csv", data, output);
				return prepFilePath;
			}
		}

		/// <summary>
		/// Same flow as PerfWorkerPayFlat, but produces one row per work unit through ToCsvItems.
		/// </summary>
		public async Task<string?> PerfWorkerPayItems(IEnumerable<PerfWorkerPay> records, string fileName)
		{
			if (records == null || records.Count() == 0)
			{
				return null;
			}

			var data = ToCsvItems(records);
			var prepFilePath = FileTool.PrepareOutputFilePath(fileName, this.outfolder, null);
			using (var output = new FileStream(prepFilePath, FileMode.Create, FileAccess.Write))
			{
				await reportingService.GenerateReportAsync("csv", data, output);
				return prepFilePath;
			}
		}

		public async Task<string?> PerfWorkerPayHistory(IEnumerable<PerfWorkerPay> records, string fileName)
		{
			if (records == null || records.Count() == 0)
			{
				return null;
			}

			// Both the session and the date used to pick active blocks come from the first record
			// only, so all records are expected to share one work day.
			var session = records.First().Perf.GetSession();
			// The block query is started before the cultivar query is awaited, so the two lookups
			// can overlap. The block result is awaited inside the next statement.
			var blocksTask = blockQuery.GetAllAsync();
			var cultivars = new List<Cultivar>(await cultQuery.GetAllAsync());
			// GetStartTime() is dereferenced with !.Value, so a first record without a start time
			// throws InvalidOperationException here.
			var blocks = new List<BlockDisplayVM>(Block.FindActiveOnDate(await blocksTask, records.First().Perf.GetStartTime()!.Value).Select(a => BlockDisplayVM.FromBlock(a, cultivars)));
			// Only PerfPicker records become history rows. Rows are sorted by PickedAt, so the CSV
			// runs in time order.
			var results = ToCsvHistory(
				HistoryRecordDisplay.FromPerformance(records.Where(a => a.Perf is PerfPicker).Select(a => a.Perf as PerfPicker)!, blocks, session.GetUnits())
				.OrderBy(h => h.PickedAt).ToList()
			);
			var prepFilePath = FileTool.PrepareOutputFilePath(fileName, this.outfolder, null);
			using (var output = new FileStream(prepFilePath, FileMode.Create, FileAccess.Write))
			{
				await reportingService.GenerateReportAsync("csv", results, output);
				return prepFilePath;
			}
		}

		public async Task<string?> PerfWorkerBlock(IEnumerable<PerfWorkerPay> records, string fileName, bool kgs)
		{
			if (records == null || records.Count() == 0)
			{
				return null;
			}

			var session = records.First().Perf.GetSession();
			// The unit with the highest Cost supplies the outer and inner container names used for
			// the measure label.
			var unit = session.GetUnits().OrderByDescending(u => u.Cost).First();
			var outerName = unit.OuterVariantName;
			var innerName = unit.InnerVariantName;

			var blocksTask = blockQuery.GetAllAsync();
			var cultivars = new List<Cultivar>(await cultQuery.GetAllAsync());
			var blocks = new List<BlockDisplayVM>(Block.FindActiveOnDate(await blocksTask, records.First().Perf.GetStartTime()!.Value).Select(a => BlockDisplayVM.FromBlock(a, cultivars)));
			var models = HistoryRecordDisplay.FromPerformance(records.Where(a => a.Perf is PerfPicker).Select(a => a.Perf as PerfPicker)!, blocks, session.GetUnits())
				.OrderBy(h => h.PickedAt).ToList();
			// True when there is no inner name or the total inner count is zero or less. In that
			// case a container report falls back to outers.
			var banInners = innerName == null || models.Sum(h => h.InnerCount) <= 0;
			// Option 0 means kgs, 1 outers and 2 inners. For example, with kgs false, an inner
			// name present and a total inner count of 0, banInners is true, giving option 1 and
			// measure = outerName.
			var option = kgs ? 0 : (banInners ? 1 : 2);
			var measure = option switch 
			{
				0 => "kgs",
				1 => outerName,
				2 => innerName,
				_ => "kilos",
			};
			var results = ToCsvBlockReport(
				models, 
				option,
				measure
			);
			var prepFilePath = FileTool.PrepareOutputFilePath(fileName, this.outfolder, null);
			using (var output = new FileStream(prepFilePath, FileMode.Create, FileAccess.Write))
			{
				await reportingService.GenerateReportAsync("csv", results, output);
				return prepFilePath;
			}
		}

		/// <summary>
		/// Every record must wrap a PerfPicker, or a plain Exception is thrown. Empty input passes
		/// that check and then fails at First(), which is why the Perf* callers return null first.
		/// </summary>
		public static IDictionary<string, object> ToCsvTotals(IEnumerable<PerfWorkerPay> records, bool doKgs, bool doContainers, bool doPay)
		{
			if (!records.All(r => r.Perf is PerfPicker))
			{
				throw new Exception("the pickers have been corrupted");
			}

			var session = records.First().Perf.GetSession();
			// As in PerfWorkerBlock, the highest-cost unit of the first record's session names the
			// container columns.
			var outerName = session.GetUnits().OrderByDescending(u => u.Cost).First().OuterVariantName;
			var innerName = session.GetUnits().OrderByDescending(u => u.Cost).First().InnerVariantName;
			var bySession = records.Select(r => r.Perf)
				.GroupBy(p => { var s = p.GetSession(); return new { s.DivisionCode, s.DivisionName, s.LocationId, s.LocationName, s.ActivityId, s.ActivityName }; })
				.ToList()
				.Select(s => new TimelessHighLevelSession(s.Key.DivisionCode, s.Key.DivisionName, s.Key.LocationId, s.Key.LocationName, s.Key.ActivityId, s.Key.ActivityName, s)).ToList();
			var units = bySession.SelectMany(s => 
				s.PerfWorkers.SelectMany(p => p.WorkUnits).GroupBy(u => new UnitRecord(s.DivisionCode, s.DivisionName, s.ActivityId, s.ActivityName, u.UnitName, u.PayableVariantName))
				.Select(u => u.Key)
			);
			// Here the name has the opposite sense to PerfWorkerBlock. True means the inner
			// columns are included, which needs container columns requested, an inner name and a
			// positive total inner count.
			var banInners = doContainers && innerName != null && records.Select(r => r.Perf as PerfPicker).Sum(p => p.InnerCount) > 0;

			var dict = new Dictionary<string, object>();

			var rows = new List<object>();
			// Each heading is added under the same flag, and in the same order, as its value in
			// the loop below. Both lists must change together or the columns shift.
			var headings = new List<object>();
			headings.Add("Date");
			headings.Add("ID");
			headings.Add("Name");
			headings.Add("Hours");
			if (doPay) headings.Add("Pay");
			if (doPay) headings.Add("Pay/hr");
			if (doPay) headings.Add("Value/hr");
			if (doKgs) headings.Add("Kgs");
			if (doKgs) headings.Add("Kgs/hr");
			if (doContainers) headings.Add(PunnetType.Pluralise(outerName));
			if (doContainers) headings.Add($"{PunnetType.Pluralise(outerName)}/hr");
			if (banInners) headings.Add(PunnetType.Pluralise(innerName));
			if (banInners) headings.Add($"{PunnetType.Pluralise(innerName)}/hr");
			headings.Add("Rubbish Kgs");
			if (doPay) headings.Add("Top Up");
			if (doPay) headings.Add("Score");
			if (doPay) headings.Add("Experience");
			headings.Add("Warnings");
			headings.Add("Employer");
			rows.Add(headings);

			foreach (var record in records)
			{
				var picker = record.Perf as PerfPicker;
				var p = record.Perf;
				var values = new List<object>();
				// Dates are written day-first (dd/MM/yyyy), unlike the history and block reports,
				// which use yyyy-MM-dd.
				values.Add(picker?.GetSession()?.WorkDate.ToString("dd/MM/yyyy"));
				values.Add(picker!.EmployeeId);
				values.Add(picker!.EmployeeName);
				values.Add(Math.Round(p.HoursWorked, 2));
				if (doPay) values.Add(Math.Round(record.Pay, 2));
				// A missing optional value leaves the cell as null rather than zero.
				if (doPay) values.Add(record.PayPerHour.HasValue ? Math.Round(record.PayPerHour!.Value, 2) : null);
				if (doPay) values.Add(p.PieceValuePerHour.HasValue ? Math.Round(p.PieceValuePerHour!.Value, 2) : null);
				if (doKgs) values.Add(Math.Round(picker.Kgs, 2));
				if (doKgs) values.Add(Math.Round(picker.KgsPerHour, 2));
				if (doContainers) values.Add(Math.Round(picker.OuterCount, 2));
				if (doContainers) values.Add(Math.Round(picker.OutersPerHour, 2));
				if (banInners) values.Add(Math.Round(picker.InnerCount, 2));
				if (banInners) values.Add(Math.Round(picker.InnersPerHour, 2));
				values.Add(picker.RubbishKgs.HasValue ? Math.Round(picker.RubbishKgs!.Value, 2) : null);
				if (doPay) values.Add(Math.Round(record.TopUp, 2));
				if (doPay) values.Add(p.ProductivityScore.HasValue ? Math.Round(p.ProductivityScore!.Value, 2) : null);
				if (doPay) values.Add(picker.Experience);
				values.Add(picker.NumWarnings);
				values.Add(picker.EmployerName);
				rows.Add(values);
			}

			dict["rows"] = rows;

			return dict;
		}

		/// <summary>
		/// Builds one row per worker with fixed columns, followed by a quantity and pay column pair
		/// for each distinct combination of division, location, activity, unit, variant and rate.
		/// For example, one unit paid at two rates in the same location yields two column pairs.
		/// </summary>
		public static IDictionary<string, object> ToCsvFlatByRate(IEnumerable<PerfWorkerPay> records, DateTime startDate, DateTime endDate)
		{
			var bySession = records.Select(r => r.Perf)
				.GroupBy(p => { var s = p.GetSession(); return new { s.DivisionCode, s.DivisionName, s.LocationId, s.LocationName, s.ActivityId, s.ActivityName }; })
				.ToList()
				.Select(s => new TimelessHighLevelSession(s.Key.DivisionCode, s.Key.DivisionName, s.Key.LocationId, s.Key.LocationName, s.Key.ActivityId, s.Key.ActivityName, s)).ToList();
			var units = bySession.SelectMany(s =>
				s.PerfWorkers.SelectMany(p => p.WorkUnits).GroupBy(u => new FullPayRateRecord(s.DivisionCode, s.DivisionName, s.LocationId, s.LocationName, s.ActivityId, s.ActivityName, u.UnitName, u.PayableVariantName, u.Rate))
				.Select(u => u.Key)
			);

			var dict = new Dictionary<string, object>();

			var rows = new List<object>();
			var headings = new List<object>();
			headings.Add("Period start");
			// The "Period end" column appears only when the dates differ, and the matching value
			// below uses the same test.
			if (startDate != endDate) headings.Add("Period end");
			headings.Add("ID");
			headings.Add("Employee Name");
			headings.Add("Pay");
			headings.Add("Hours");
			headings.Add("$/hr");
			headings.Add("Items/hr");
			headings.Add("Score");
			headings.Add("Experience");
			// A single picker anywhere in the input adds the Rubbish column for all rows.
			// Non-picker rows get an empty string so the columns stay aligned.
			if (records.Any(a => a.Perf is PerfPicker)) headings.Add("Rubbish");

			foreach (var unit in units)
			{
				// Each unit adds two headings, the descriptive one over the quantity and "$" over
				// the pay, matching the two values added per unit below.
				headings.Add($"{unit.DivisionCode}-{unit.LocationName}-{unit.ActivityName}-{unit.UnitName}-{unit.PayableVariantName}-{unit.Rate}");
				headings.Add("$");
			}
			rows.Add(headings);

			foreach (var record in records)
			{
				var values = new List<object>();
				values.Add(startDate.ToString("dd/MM/yyyy"));
				if (startDate != endDate) values.Add(endDate.ToString("dd/MM/yyyy"));
				values.Add(record.Perf.EmployeeId);
				values.Add(record.Perf.EmployeeName);
				values.Add(record.Pay);
				values.Add(record.Perf.HoursWorked);
				values.Add(record.PayPerHour);
				values.Add(record.Perf.UnitsPerHour);
				values.Add(record.Perf.ProductivityScore);
				values.Add(record.Perf.Experience);
				var p = record.Perf;
				if (records.Any(a => a.Perf is PerfPicker))
				{

					var picker = p as PerfPicker;
					if (picker != null)
					{
						values.Add(picker.RubbishRatio);
					}
					else
					{
						values.Add("");
					}
				}
				foreach (var unit in units)
				{
					// A worker's units are matched on context as well as name, variant and rate,
					// so identical units from different locations land only in their own column.
					var ctx = p.GetSession();
					var thisEmpUnits = p.WorkUnits.Where(pu => ctx.DivisionCode == unit.DivisionCode && ctx.LocationId == unit.LocationId && ctx.ActivityId == unit.ActivityId && pu.UnitName == unit.UnitName && pu.PayableVariantName == unit.PayableVariantName && (pu.Rate == unit.Rate));
					// A worker with no matching units gets 0 for both quantity and pay in that
					// column pair.
					values.Add(thisEmpUnits.Sum(f => f.PayableQty));
					values.Add(thisEmpUnits.Sum(f => f.Pay));
				}
				rows.Add(values);
			}

			dict["rows"] = rows;

			return dict;
		}

		public static IDictionary<string, object> ToCsvItems(IEnumerable<PerfWorkerPay> records)
		{
			// Pay per hour for this report is recomputed from each worker's performance with this
			// calculator, rather than taken from the record passed in.
			var calc = new HortAward2022();

			var dict = new Dictionary<string, object>();

			var rows = new List<object>();
			var headings = new List<object>();
			headings.Add("WorkDate");
			headings.Add("ID");
			headings.Add("Employee Name");
			headings.Add("Crop");
			headings.Add("Location");
			headings.Add("Activity");
			headings.Add("Unit");
			headings.Add("Qty");
			headings.Add("Measurement");
			headings.Add("Rate");
			headings.Add("Pay");
			headings.Add("Hours");
			headings.Add("$/hr");
			headings.Add("Qty/hr");
			headings.Add("Score");
			headings.Add("Experience");
			rows.Add(headings);

			foreach (var record in records)
			{
				var p = record.Perf;
				var rerecord = new PerfWorkerPay(p, calc);
				var session = p.GetSession();

				// Worker-level figures (hours, $/hr, qty/hr, score, experience) appear only on a
				// worker's first unit row, and later rows get empty strings. A worker with no work
				// units produces no rows at all.
				var firstUnit = true;
				foreach (var unit in p.WorkUnits)
				{
					var values = new List<object>();

					values.Add(session.WorkDate.ToString("dd/MM/yyyy"));
					values.Add(record.Perf.EmployeeId);
					values.Add(record.Perf.EmployeeName);
					values.Add(session.DivisionCode);
					values.Add(session.LocationName);
					values.Add(session.ActivityName);
					values.Add(unit.UnitName);
					values.Add(unit.PayableQty);
					values.Add(unit.PayableVariantName);
					values.Add(unit.Rate);
					values.Add(unit.Pay);
					values.Add(firstUnit ? Math.Round(p.HoursWorked, 2) : "");
					values.Add(firstUnit ? (rerecord.PayPerHour.HasValue ? Math.Round(rerecord.PayPerHour!.Value, 2) : null) : "");
					values.Add(firstUnit ? Math.Round(p.UnitsPerHour, 2) : "");
					values.Add(firstUnit ? (p.ProductivityScore.HasValue ? Math.Round(p.ProductivityScore!.Value, 2) : null) : "");
					values.Add(firstUnit ? p.Experience : "");
					rows.Add(values);
					firstUnit = false;
				}
			}

			dict["rows"] = rows;

			return dict;
		}

		public static IDictionary<string, object> ToCsvHistory(IEnumerable<HistoryRecordDisplay> results)
		{
			var dict = new Dictionary<string, object>();

			var rows = new List<object>();
			// The two blank headings sit over the pluralised outer and inner container names that
			// follow each count.
			var headings = new List<string>();
			headings.AddRange(new string[] {
				"Date",
				"Time",
				"Block",
				"Station",
				"ID",
				"Name",
				"Unit",
				"Unit Detail",
				"Kgs Picked",
				"Outer",
				"",
				"Inner",
				"",
				"Avg container",
				"Employer"
			});
			rows.Add(headings);

			foreach (var r in results)
			{
				var items = new List<object>
				{
					r.PickedAt.ToString("yyyy-MM-dd"),
					r.PickedAt.ToString("HH:mm:ss"),
					r.BlockName,
					r.StationName,
					r.EmployeeId,
					r.EmployeeName,
					r.UnitName,
					r.UnitDetail,
					Math.Round(r.KgsPicked, 2),
					Math.Round(r.OuterCount, 2),
					PunnetType.Pluralise((r.OuterName)),
					Math.Round(r.InnerCount, 2),
					PunnetType.Pluralise((r.InnerName)),
					r.OuterCount != 0 ? Math.Round(r.KgsPicked / r.OuterCount, 2) : (decimal?)null,
					r.ContractorName
				};
				rows.Add(items);
			}

			dict.Add("rows", rows);

			return dict;
		}

		/// <summary>
		/// Lays out a pivot with one column per block and one row per picker. doKgsOutersInners
		/// selects kgs (0), outers (1) or inners (2), and any other value falls back to kgs.
		/// </summary>
		public static IDictionary<string, object> ToCsvBlockReport(IEnumerable<HistoryRecordDisplay> records, int doKgsOutersInners, string measure)
		{
			var dict = new Dictionary<string, object>();

			var rows = new List<object>();

			// GroupBy keeps blocks in order of first appearance, so with time-sorted input the
			// block columns follow picking order.
			var byBlock = records.GroupBy(r => r.BlockName, g => g);

			var headings = new List<string>();
			headings.AddRange(new string[] {
					"Date",
					"ID",
					"Employee",
					"Employer",
				});

			foreach (var block in byBlock)
			{
				headings.Add(block.Key);
			}

			rows.Add(headings);

			var row = new List<object>();
			{
				// The totals row is dated from the first record. Empty input would throw here,
				// which the caller prevents by returning null first.
				var date = records.First().PickedAt;
				row.Add(date.ToString("yyyy-MM-dd"));
				row.Add("");
				row.Add("TOTALS");
				// The measure label sits under the Employer heading, for example "(kgs)".
				row.Add($"({measure})");

				foreach (var g in byBlock)
				{
					// Sums over all records for the block, so the figure is the block total across
					// every picker.
					var filtered = records.Where(a => a.BlockName == g.Key);
					decimal value = doKgsOutersInners switch
					{
						0 => filtered.Sum(a => a.KgsPicked),
						1 => filtered.Sum(a => a.OuterCount),
						2 => filtered.Sum(a => a.InnerCount),
						_ => filtered.Sum(a => a.KgsPicked),
					};
					// Zero totals are written as null, leaving the cell empty instead of showing
					// 0.
					row.Add(value == decimal.Zero ? null : value);
				}

				// The empty lists on either side write blank lines that set the totals row apart
				// from the headings and the picker rows.
				rows.Add(new List<string>());
				rows.Add(row);
				rows.Add(new List<string>());
			}

			// One row per employee, name and contractor combination, ordered by contractor and
			// then by employee ID.
			foreach (var picker in records
				.GroupBy(r => new { r.EmployeeId, r.EmployeeName, r.ContractorName })
				.OrderBy(g => g.Key.ContractorName)
				.ThenBy(g => g.Key.EmployeeId))
			{
				var row2 = new List<object>();
				// Picker rows leave the Date column empty, since only the totals row carries the
				// date.
				row2.Add(null);
				row2.Add(picker.Key.EmployeeId);
				row2.Add(picker.Key.EmployeeName);
				row2.Add(picker.Key.ContractorName);
				foreach (var g in byBlock)
				{
					var filtered = picker.Where(a => a.BlockName == g.Key);
					decimal value = doKgsOutersInners switch
					{
						0 => filtered.Sum(a => a.KgsPicked),
						1 => filtered.Sum(a => a.OuterCount),
						2 => filtered.Sum(a => a.InnerCount),
						_ => filtered.Sum(a => a.KgsPicked),
					};
					row2.Add(value == decimal.Zero ? null : value);
				}
				rows.Add(row2);
			}

			dict.Add("rows", rows);

			return dict;
		}
	}
}
