/*
 * Builds packing performance reports as CSV files. A caller passes one of four report names to
 * RunReport, which hands off to a report method. That method returns null for null or empty
 * records. Otherwise it turns the records into a dictionary whose "rows" entry is a list starting
 * with a header row, writes it through the reporting service's "csv" report into a file under the
 * output folder, and returns the file path. The constructor is private, so instances come from the
 * async Create factory. The static ToCsv methods build the row data and need no instance.
 */
using Dorrafen.Report;
using Dorrafen.Report.ReportTypes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Yummy.List;
using Yummy.Logging;
using Yummy.Packing;
using Yummy.Reporter;

namespace Yummy.Performance
{
	public class PackPunnetPerfReporter : IPerfReporter
	{
		const string REPORTNAME_Totals = "Totals";
		const string REPORTNAME_TotalsAndPay = "Totals & Pay";
		const string REPORTNAME_Items = "Items";
		const string REPORTNAME_History = "History";

		/// <summary>
		/// These are the names RunReport accepts; any other name throws NotImplementedException.
		/// </summary>
		public IEnumerable<string> ReportNames { get; } = [REPORTNAME_Totals, REPORTNAME_TotalsAndPay, REPORTNAME_Items, REPORTNAME_History];

		protected string outfolder;
		protected readonly IReportingService reportingService;
		protected readonly ILoggerFacade logger;

		private PackPunnetPerfReporter(string outputFolder, IReportingService reportingService, ILoggerFacade logger)
		{
			this.outfolder = outputFolder;
			this.reportingService = reportingService;
			this.logger = logger;
		}

		/// <summary>
		/// Builds the reporting service first, because the private constructor needs it. The
		/// service gets the XML, CSV and text report types, the executing assembly and one report
		/// info built with NoScriptCsv("csv"), which is the name every report method passes to
		/// GenerateReportAsync.
		/// </summary>
		public static async Task<IPerfReporter> Create(string outputFolder, ILoggerFacade logger)
		{
			var types = new IReportType[] {
				new XmlReportType(),
				new CsvReportType(),
				new TextReportType(),
			};

			var reportInfos = new[] {
				new ReportInfo.Builder()
					.NoScriptCsv("csv")
					.Build()
			};

			var reportingService = await ReportingService.CreateAssemblyEmbedded(types, Assembly.GetExecutingAssembly(), reportInfos);
			return new PackPunnetPerfReporter(outputFolder, reportingService, logger);
		}

		/// <summary>
		/// The chosen method's task is returned without being awaited. Errors inside it surface
		/// when the caller awaits, while an unknown name throws at once.
		/// </summary>
		public Task<string?> RunReport(string reportName, IEnumerable<PerfWorkerPay> records, string fileName)
		{
			var handle = reportName switch
			{
				REPORTNAME_Totals => PerfWorkerPayFlat(records, fileName, false),
				REPORTNAME_TotalsAndPay => PerfWorkerPayFlat(records, fileName, true),
				REPORTNAME_Items => PerfWorkerPayItems(records, fileName),
				REPORTNAME_History => PerfWorkerPayHistory(records, fileName),
				_ => throw new NotImplementedException(),
			};
			return handle;
		}

		/// <summary>
		/// With doPay false the Totals report has no pay, rate, top-up, score or experience
		/// columns. The records are enumerated by Count() and again while rows are built.
		/// FileMode.Create overwrites an existing file at the same path.
		/// </summary>
		public async Task<string?> PerfWorkerPayFlat(IEnumerable<PerfWorkerPay> records, string fileName, bool doPay)
		{
			if (records == null || records.Count() == 0)
				return null;

			IDictionary<string, object> output = ToCsvTotals(records, doPay);

			var outpath = FileTool.PrepareOutputFilePath(fileName, outfolder);

			// The stream stays open until generation has finished and is disposed afterwards, so
			// the returned path points at a complete file.
			using (var stream = new FileStream(outpath, FileMode.Create, FileAccess.Write))
				await reportingService.GenerateReportAsync("csv", output, stream, null, true);

			return outpath;
		}

		public async Task<string?> PerfWorkerPayItems(IEnumerable<PerfWorkerPay> records, string fileName)
		{
			if (records == null || records.Count() == 0)
				return null;

			IDictionary<string, object> output = ToCsvItems(records);

			var outpath = FileTool.PrepareOutputFilePath(fileName, outfolder);

			using (var stream = new FileStream(outpath, FileMode.Create, FileAccess.Write))
				await reportingService.GenerateReportAsync("csv", output, stream, null, true);

			return outpath;
		}

		public async Task<string?> PerfWorkerPayHistory(IEnumerable<PerfWorkerPay> records, string fileName)
		{
			if (records == null || records.Count() == 0)
				return null;

			// The first record's session supplies the units for every record. Records whose Perf
			// is not a PerfPacker are dropped before the history is built.
			var session = records.First().Perf.GetSession();
			var history = PackPunnetHistoryDisplay
				.FromPerformance(
					records
						.Where(a => a.Perf is PerfPacker)
						.Select(a => a.Perf as PerfPacker),
					session.GetUnits())
				.OrderBy(h => h.PackedAt)
				/* Don't show open carts with 0 inners. */
				.Where(h => h.IssueType != "open" || h.InnerCount != 0);

			// ToList runs the filtered, sorted query once before rows are written.
			IDictionary<string, object> output = ToCsvHistory(history.ToList());

			var outpath = FileTool.PrepareOutputFilePath(fileName, outfolder);

			using (var stream = new FileStream(outpath, FileMode.Create, FileAccess.Write))
				await reportingService.GenerateReportAsync("csv", output, stream, null, true);

			return outpath;
		}

		/// <summary>
		/// Throws if any record is not a PerfPacker. An empty sequence passes that check but then
		/// fails at First().
		/// </summary>
		public static IDictionary<string, object> ToCsvTotals(IEnumerable<PerfWorkerPay> records, bool doPay)
		{
			if (!records.All(r => r.Perf is PerfPacker))
				throw new Exception("bad packers, i can't work with this");

			var session = records.First().Perf.GetSession();

			/* Find units for columns, hashed with Division | Activity */
			var outerName_byDiv = session.GetUnits().OrderByDescending(u => u.Cost).First().OuterVariantName;
			var innerName_byDiv = session.GetUnits().OrderByDescending(u => u.Cost).First().InnerVariantName;
			// Groups performances by session division, location and activity, and then collects
			// one UnitRecord per division, activity, unit name and payable variant across every
			// worker's work units. Location is not part of UnitRecord, so the same unit at two
			// locations yields one column if UnitRecord equality treats them as equal.
			var divUnit = records.Select(r => r.Perf).GroupBy(p => {
				var s = p.GetSession();
				return new { s.DivisionCode, s.DivisionName, s.LocationId, s.LocationName, s.ActivityId, s.ActivityName };
			}).ToList().Select(a => new TimelessHighLevelSession(a.Key.DivisionCode, a.Key.DivisionName, a.Key.LocationId, a.Key.LocationName, a.Key.ActivityId, a.Key.ActivityName, a)).SelectMany(s => {
				return s.PerfWorkers.SelectMany(p => p.WorkUnits).GroupBy(u => new UnitRecord(s.DivisionCode, s.DivisionName, s.ActivityId, s.ActivityName, u.UnitName, u.PayableVariantName)).Select(a => a.Key);
			}).Distinct();

			var csv = new Dictionary<string, object>();

			var outRows = new List<object>();

			/* Write header */
			var headRow = new List<object>();
			headRow.Add("Date");
			headRow.Add("ID");
			headRow.Add("Name");
			headRow.Add("Hours");
			if (doPay) headRow.Add("Pay");
			if (doPay) headRow.Add("Pay/hr");
			if (doPay) headRow.Add("Value/hr");
			headRow.Add(PunnetType.Pluralise(outerName_byDiv));
			headRow.Add(PunnetType.Pluralise(innerName_byDiv));
			headRow.Add(PunnetType.Pluralise(innerName_byDiv) + "/hr");
			// divUnit is a deferred query, so it is re-run here and for every body row. Each run
			// walks the same records in the same order, which keeps each per-unit cell under its
			// header.
			foreach (var unit in divUnit)
				headRow.Add(PunnetType.Pluralise(unit.PayableVariantName) + " (" + unit.UnitName + ")");
			if (doPay) headRow.Add("Top Up");
			if (doPay) headRow.Add("Score");
			if (doPay) headRow.Add("Experience");
			headRow.Add("Warnings");
			headRow.Add("Waste kgs");
			headRow.Add("Packed kgs");
			headRow.Add("Employer");

			outRows.Add(headRow);

			/* Write body */
			foreach (var record in records)
			{
				var lPacker = (record.Perf as PerfPacker);
				var lPerf = record.Perf;

				var csvRow = new List<object>();
				csvRow.Add(lPacker?.GetSession()?.WorkDate.ToString("dd/MM/yyyy"));
				csvRow.Add(lPacker.EmployeeId);
				csvRow.Add(lPacker.EmployeeName);
				csvRow.Add(Math.Round(lPerf.HoursWorked, 2));
				if (doPay) csvRow.Add(Math.Round(record.Pay, 2));
				// A missing rate or score becomes a null cell rather than zero.
				if (doPay) csvRow.Add(record.PayPerHour.HasValue ? Math.Round(record.PayPerHour.Value, 2) : null);
				if (doPay) csvRow.Add(lPerf.PieceValuePerHour.HasValue ? Math.Round(lPerf.PieceValuePerHour.Value, 2) : null);
				csvRow.Add(Math.Round(lPacker.OuterCount, 2));
				csvRow.Add(Math.Round(lPacker.InnerCount, 2));
				csvRow.Add(Math.Round(lPacker.InnersPerHour, 2));
				foreach (var unit in divUnit)
				{
					// Each per-unit cell sums PayableQty over the packer's matching units in the
					// column's division and activity. It is 0 when the packer has none of that unit.
					var packSession = lPacker.GetSession();
					// The session test compares the packer's own session with the column. For
					// example, a packer in division A with 12 of a unit gets 12 under the division
					// A column and 0 under the same unit's column for division B.
					var units = lPacker.WorkUnits.Where(pu => packSession.DivisionCode == unit.DivisionCode && packSession.ActivityId == unit.ActivityId && pu.UnitName == unit.UnitName && pu.PayableVariantName == unit.PayableVariantName);
					csvRow.Add(units.Sum(f => f.PayableQty));
				}
				if (doPay) csvRow.Add(Math.Round(record.TopUp, 2));
				if (doPay) csvRow.Add(lPerf.ProductivityScore.HasValue ? Math.Round(lPerf.ProductivityScore.Value, 2) : null);
				if (doPay) csvRow.Add(lPacker.Experience);
				csvRow.Add(lPacker.NumWarnings);
				csvRow.Add(Math.Round(lPacker.WasteKgs, 2));
				csvRow.Add(Math.Round(lPacker.Kgs, 2));
				csvRow.Add(lPacker.EmployerName);
				outRows.Add(csvRow);
			}

			csv["rows"] = outRows;

			return csv;
		}

		public static IDictionary<string, object> ToCsvItems(IEnumerable<PerfWorkerPay> records)
		{
			// Pay per hour is recalculated with HortAward2022 by wrapping each performance in a
			// new PerfWorkerPay, instead of reading the record's own value.
			IPayCalculator calculator = new HortAward2022();
			var csv = new Dictionary<string, object>();

			var outRows = new List<object>();
			var headRow = new List<object>();
			headRow.Add("WorkDate");
			headRow.Add("ID");
			headRow.Add("Employee Name");
			headRow.Add("Crop");
			headRow.Add("Location");
			headRow.Add("Activity");
			headRow.Add("Unit");
			headRow.Add("Qty");
			headRow.Add("Measurement");
			headRow.Add("Rate");
			headRow.Add("Pay");
			headRow.Add("Hours");
			headRow.Add("$/hr");
			headRow.Add("Qty/hr");
			headRow.Add("Score");
			headRow.Add("Experience");

			outRows.Add(headRow);

			foreach (var record in records)
			{
				var perf = record.Perf;
				var reRecord = new PerfWorkerPay(perf, calculator);
				var session = perf.GetSession();

				bool firstUnit = true;

				// There is one row per work unit, so a worker with no work units produces no rows.
				foreach (var unit in perf.WorkUnits)
				{
					var row = new List<object>();

					row.Add(session.WorkDate.ToString("dd/MM/yyyy"));
					row.Add(record.Perf.EmployeeId);
					row.Add(record.Perf.EmployeeName);
					row.Add(session.DivisionCode);
					row.Add(session.LocationName);
					row.Add(session.ActivityName);
					row.Add(unit.UnitName);
					row.Add(unit.PayableQty);
					row.Add(unit.PayableVariantName);
					row.Add(unit.Rate);
					row.Add(unit.Pay);
					// Per-worker figures appear only on a worker's first unit row. Later rows get
					// an empty string, so summing the column counts each worker once.
					row.Add(firstUnit ? Math.Round(perf.HoursWorked, 2) : "");
					row.Add(firstUnit ? (reRecord.PayPerHour.HasValue ? Math.Round(reRecord.PayPerHour.Value, 2) : null) : "");
					row.Add(firstUnit ? Math.Round(perf.UnitsPerHour, 2) : "");
					row.Add(firstUnit ? (perf.ProductivityScore != null ? Math.Round(perf.ProductivityScore.Value, 2) : null) : "");
					row.Add(firstUnit ? perf.Experience : "");
					outRows.Add(row);
					firstUnit = false;
				}
			}

			csv["rows"] = outRows;

			return csv;
		}

		/// <summary>
		/// Unlike the other reports, this one puts the date in yyyy-MM-dd form and the time in a
		/// separate column. Rows appear in the order given, which PerfWorkerPayHistory sorts by
		/// PackedAt.
		/// </summary>
		public static IDictionary<string, object> ToCsvHistory(IEnumerable<PackPunnetHistoryDisplay> results)
		{
			var csv = new Dictionary<string, object>();
			var rows = new List<object>();

			var headerRow = new List<string>();
			headerRow.AddRange([
				"Date",
				"Time",
				"Station",
				"ID",
				"Name",
				"Unit",
				"Unit Detail",
				"Count",
				"Measurement",
				"Type",
				"Employer"
			]);
			rows.Add(headerRow);

			foreach (var row in results)
			{
				var csvRow = new List<object>();
				csvRow.Add(row.PackedAt.ToString("yyyy-MM-dd"));
				csvRow.Add(row.PackedAt.ToString("HH:mm:ss"));
				csvRow.Add(row.StationName);
				csvRow.Add(row.EmployeeId);
				csvRow.Add(row.EmployeeName);
				csvRow.Add(row.UnitName);
				csvRow.Add(row.UnitDetail);
				csvRow.Add(Math.Round(row.InnerCount, 2));
				// InnerName is pluralised here, the same way as the inner column names in the
				// Totals report header.
				csvRow.Add(PunnetType.Pluralise(row.InnerName));
				csvRow.Add(row.IssueType);
				csvRow.Add(row.ContractorName);
				rows.Add(csvRow);
			}

			csv.Add("rows", rows);

			return csv;
		}
	}
}
