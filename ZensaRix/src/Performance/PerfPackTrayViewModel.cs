/*
 * Loads one work day's tray-packing results, sums them into day totals the view is told about, and
 * keeps a packed-versus-sold table for the week holding that day. RunQuery clears the day values
 * first, loads the punnet list once, fetches packers and per-punnet packing, keeps the punnets
 * used that day, builds per-packer results and totals, and reloads the weekly table only when the
 * week changes. The two export commands hand PerfResults and that day's punnets to
 * ReportPackingTrays, which writes a sheet with a heading row and one row per packer, and then
 * open the file it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Commands;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Yummy.App;
using GalviVan.UI;
using Yummy.List;
using Yummy.Performance;
using Yummy.Packing;
using Yummy.Types;
using Yummy.Alg;

namespace ZensaRix.Performance;

public class PerfPackTrayViewModel : NavigationViewModelBase, ILoadByDate
{
	private readonly IPerformanceQuery q;
	private readonly ITrayPackingQuery packingQuery;
    private readonly IPunnetTypeQuery punnetQuery;
    private bool hasStarted;
    /// <summary>
    /// Every punnet type, loaded on the first RunQuery and kept for later calls.
    /// </summary>
    private PunnetType[] punnets;

    private readonly FarmAppSettings appSettings;
	/// <summary>
	/// Punnets with packing on the loaded day, sorted by description; they set the per-punnet
	/// columns of both exports.
	/// </summary>
	private PunnetType[] activePunnets;
	/// <summary>
	/// Week whose rows are in WeeklyTotals; it starts null so the first query loads its week.
	/// </summary>
	private YummyWeek currentWeek;

	/// <summary>
	/// Sets only WorkDate; queries, settings, commands and WeeklyTotals stay unset.
	/// </summary>
	public PerfPackTrayViewModel()
	{
		WorkDate = DateTime.Today;
	}

	public PerfPackTrayViewModel(IPerformanceQuery q, ITrayPackingQuery packingQuery, IPunnetTypeQuery punnetQuery, FarmAppSettings appSettings)
	{
		this.q = q;
        this.punnetQuery = punnetQuery;
		this.packingQuery = packingQuery;
		this.appSettings = appSettings;

		// Both commands share CanExecuteExport, so they enable together once RunQuery has set
		// WorkDate; raise() re-checks them.
		ExportNoMoneyCommand = new DelegateCommand(ExecuteExportNoMoney, CanExecuteExport);
		ExportFullDetailsCommand = new DelegateCommand(ExecuteExportFull, CanExecuteExport);

		this.Title = "Old Tray Packing";
		currentWeek = null;
		WeeklyTotals = new ObservableCollection<TrayPackedSoldVM>();
	}

	public DateTime? WorkDate { get; private set; }
	public IEnumerable<PerfTrayPacker> PerfResults { get; private set; }
	public double? TotalKilos { get; private set; }
	public double? TotalHours { get; private set; }
	public int? PackerCount { get; private set; }
	public decimal? PackCost { get; private set; }
	public double? WasteKilos { get; private set; }
	public double? WastePercent { get; private set; }

    public ObservableCollection<TrayPackedSoldVM> WeeklyTotals { get; private set; }

    public DelegateCommand ExportNoMoneyCommand { get; private set; }
	public DelegateCommand ExportFullDetailsCommand { get; private set; }

	/// <summary>
	/// Names the file from WorkDate as year-month-day plus a _Full suffix, writes it to the
	/// configured folder and opens it.
	/// </summary>
	private async void ExecuteExportFull()
	{
		if (!WorkDate.HasValue)
			return;

		string filename = string.Format("TrayPacking_{0}_Full.xlsx", WorkDate.Value.ToString("yyyy-MM-dd"));
		string outputFolder = appSettings.OutputFolder;

		string file = null;
		// Any failure while writing is swallowed; file stays null and nothing is opened.
		try
		{
			file = await ReportPackingTrays.GenerateFullDetail(PerfResults, activePunnets, filename, outputFolder);
		}
		catch (Exception)
		{
        }

		// UseShellExecute has the operating system open the sheet with its associated program.
		if ((file != null) && File.Exists(file))
			Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
	}

	private bool CanExecuteExport()
	{
		return WorkDate.HasValue;
	}

	/// <summary>
	/// Same flow as the full export, but without the pay columns or the file-name suffix.
	/// </summary>
	private async void ExecuteExportNoMoney()
	{
		if (!WorkDate.HasValue)
			return;

		string filename = string.Format("TrayPacking_{0}.xlsx", WorkDate.Value.ToString("yyyy-MM-dd"));
		string outputFolder = appSettings.OutputFolder;

		string file = null;
		try
		{
			file = await ReportPackingTrays.ExcelNoMoney(PerfResults, activePunnets, filename, outputFolder);
		}
		catch (Exception)
		{
		}

		if ((file != null) && File.Exists(file))
			Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
    }

    public async Task RunQuery(DateTime workDate)
	{
		// Clearing and raising before the awaits blanks the view and disables both exports while
		// the new day loads.
		WorkDate = null;
		PerfResults = new List<PerfTrayPacker>();
		TotalHours = null;
		TotalKilos = null;
		WasteKilos = null;
		WastePercent = null;
		PackerCount = null;
		PackCost = null;
		raise();

		if (punnets == null)
		{
            punnets = (await punnetQuery.GetAllAsync()).ToArray();
        }

        IEnumerable<EmptyTrayPacker> packers = await q.GetEmptyTrayPackersAsync(workDate);
        var punnetPackings = await q.GetTrayPackerDetailAsync(workDate);

		// filter punnets for this day
		var activeIds = punnetPackings.Select(a => a.PunnetTypeId).Distinct();
		// Punnets with no packing that day are dropped, and sorting by description fixes the
		// export column order.
		activePunnets = punnets.Where(a=> activeIds.Contains(a.PunnetTypeId)).OrderBy(a => a.Description).ToArray();

		// The full punnet list goes in, not just the day's punnets.
		PerfResults = Yummy.Alg.Performance.AssembleTrayPackerPerformance(punnets, packers, punnetPackings);

		// Aggregates
		WorkDate = workDate;
		TotalKilos = PerfResults.Sum(a => a.PackedKgs);
		TotalHours = PerfResults.Sum(a => a.HoursPacking);
		PackerCount = PerfResults.Count();
		PackCost = PerfResults.Sum(a => a.Pay);
		WasteKilos = PerfResults.Sum(a => a.WasteKgs);
		// Fraction of waste over everything handled, not times 100: 5 kg waste and 95 kg packed
		// give 5 / 100 = 0.05. It is null when packed kilos are zero.
		WastePercent = ((TotalKilos == 0) || ( (WasteKilos.HasValue == false) || (TotalKilos.HasValue == false))) ? null : WasteKilos / (WasteKilos + TotalKilos);
		raise();

		// Get accumulating weekly totals
		var week = YummyWeek.FromDate(workDate);
		// Moving between days of one week keeps the loaded table and skips the query.
		if (week != currentWeek)
		{
			// Cleared before the await, so the table is empty while the new week loads.
			WeeklyTotals.Clear();

			// Seven days: the week's start date through six days later.
			var totals = await packingQuery.GetPackedVsSoldAsync(week.Date, week.Date.AddDays(6));

			// Set only after the fetch returns, so if it throws, the next call fetches that week
			// again.
			currentWeek = week;

			// Tuple items are tray type, trays packed and trays sold, in that order.
			foreach (var total in totals)
				WeeklyTotals.Add(new TrayPackedSoldVM(total.Item1, total.Item2, total.Item3));
		}
	}

	public override void OnNavigatedTo()
	{
		base.OnNavigatedTo();
	}

	/// <summary>
	/// Notifies every day value and re-checks both commands; WeeklyTotals is left out as its
	/// collection reports its own changes.
	/// </summary>
	private void raise()
    {
		OnPropertyChanged("PerfResults");
		OnPropertyChanged("WorkDate");
		OnPropertyChanged("TotalKilos");
		OnPropertyChanged("WasteKilos");
		OnPropertyChanged("WastePercent");
		OnPropertyChanged("TotalHours");
		OnPropertyChanged("PackCost");
		OnPropertyChanged("PackerCount");
		ExportFullDetailsCommand.RaiseCanExecuteChanged();
        ExportNoMoneyCommand.RaiseCanExecuteChanged();
    }
}

/// <summary>
/// One read-only row of the weekly packed-versus-sold table.
/// </summary>
public class TrayPackedSoldVM
{
    public TrayPackedSoldVM(string trayType, int traysPacked, int traysSold)
    {
        this.TrayType = trayType;
        this.TraysPacked = traysPacked;
        this.TraysSold = traysSold;
    }

    public string TrayType { get; private set; }
    public int TraysPacked { get; private set; }
    public int TraysSold { get; private set; }
}

/// <summary>
/// The two exports differ only in the Pay and $/hr columns; the heading list and row layout must
/// change together in each.
/// </summary>
public class ReportPackingTrays
{
	/// <summary>
	/// Excel export that includes wastage and pay for each packer
	/// </summary>
	public static async Task<string> GenerateFullDetail(IEnumerable<PerfTrayPacker> results, PunnetType[] punnetTypes, string preferredFilename, string outputFolder)
	{
		var filler = new Dorrafen.Report.OfficeOpenXml.Fillers.ExcelEnumerableFiller();

		// The only parameter is "rows", and the filler gets a null template.
		var parameters = new Dictionary<string, object>();

		// rows holds the heading list followed by one object[] per packer
		var rows = new List<object>();
		List<string> headings = new List<string>();
		headings.AddRange(new[] { "WorkDate", "Id", "Name", "Hours", "Warnings Received", "Warnings Issued", "Contractor", "Total Trays", "PackedKgs", "WasteKgs", "Pay", "$/hr" });
		// One column per given punnet, after the fixed columns and in array order.
		for (int a = 0; a < punnetTypes.Length; a++)
			headings.Add(punnetTypes[a].Description);
		rows.Add(headings);

		foreach (var r in results)
		{
			// Sizing each row from the headings keeps the punnet counts under their headings.
			object[] row = new object[headings.Count];
			row[0] = r.WorkDate.ToString("yyyy-MM-dd");
			row[1] = r.EmployeeId;
			row[2] = r.EmployeeName;
			row[3] = r.HoursPacking;
			row[4] = r.WarningsReceived;
			row[5] = r.WarningsIssued;
			row[6] = r.ContractorName;
			row[7] = r.TotalTrays;
			row[8] = r.PackedKgs;
			row[9] = r.WasteKgs;
			row[10] = r.Pay;
			row[11] = r.PayPerHour;
			// Equals the twelve fixed headings above, so per-punnet values start right after them.
			int offset = 12;

			for (int b = 0; b < punnetTypes.Length; b++)
			{
				// A packer with no count for this punnet gets 0; if several counts match, only the
				// first is written.
				var pan = r.PackedTrayCounts.FirstOrDefault(a => a.Punnet.PunnetTypeId == punnetTypes[b].PunnetTypeId);
				if (pan == null)
					row[b + offset] = 0;
				else
					row[b + offset] = pan.NumberPacked;
			}
			rows.Add(row);
		}

		parameters.Add("rows", rows);

		// The path written and returned comes from PrepareOutputFilePath, not the name passed in.
		string outputFile = Dorrafen.Report.Wpf.WpfReportingService.PrepareOutputFilePath(preferredFilename, outputFolder);
		// FileMode.Create replaces any file already at that path.
		var output = new FileStream(outputFile, FileMode.Create);
		bool isOk = await filler.FillAsync(null, parameters, output);
		output.Flush();
		output.Close();

		// Null when the filler reports failure, so callers open nothing even though a file was
		// written.
		return isOk ? outputFile : null;
	}

	/// <summary>
	/// Excel export without pay included
	/// </summary>
	public static async Task<string> ExcelNoMoney(IEnumerable<PerfTrayPacker> results, PunnetType[] punnetTypes, string preferredFilename, string outputFolder)
	{
		var filler = new Dorrafen.Report.OfficeOpenXml.Fillers.ExcelEnumerableFiller();

		var parameters = new Dictionary<string, object>();

		// rows holds the heading list followed by one object[] per packer
		var rows = new List<object>();
		List<string> headings = new List<string>();
		headings.AddRange(new[] { "WorkDate", "Id", "Name", "Hours", "Warnings Received", "Warnings Issued", "Contractor", "Total Trays", "PackedKgs", "WasteKgs" });
		for (int a = 0; a < punnetTypes.Length; a++)
			headings.Add(punnetTypes[a].Description);
		rows.Add(headings);

		foreach (var r in results)
		{
			object[] row = new object[headings.Count];
			row[0] = r.WorkDate.ToString("yyyy-MM-dd");
			row[1] = r.EmployeeId;
			row[2] = r.EmployeeName;
			row[3] = r.HoursPacking;
			row[4] = r.WarningsReceived;
			row[5] = r.WarningsIssued;
			row[6] = r.ContractorName;
			row[7] = r.TotalTrays;
			row[8] = r.PackedKgs;
			row[9] = r.WasteKgs;
			// Equals the ten fixed headings of this export.
			int offset = 10;

			for (int b = 0; b < punnetTypes.Length; b++)
			{
				var pan = r.PackedTrayCounts.FirstOrDefault(a => a.Punnet.PunnetTypeId == punnetTypes[b].PunnetTypeId);
				if (pan == null)
					row[b + offset] = 0;
				else
					row[b + offset] = pan.NumberPacked;
			}
			rows.Add(row);
		}

		parameters.Add("rows", rows);

		string outputFile = Dorrafen.Report.Wpf.WpfReportingService.PrepareOutputFilePath(preferredFilename, outputFolder);
		var output = new FileStream(outputFile, FileMode.Create);
		bool isOk = await filler.FillAsync(null, parameters, output);
		output.Flush();
		output.Close();

		return isOk ? outputFile : null;
	}
}
