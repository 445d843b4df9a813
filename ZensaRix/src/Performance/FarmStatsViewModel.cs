/*
 * Loads picking statistics for a chosen period and shows them as per-unit totals and as daily
 * pickings, which can be exported to one spreadsheet. A change of period from PeriodVM, or the
 * first navigation to the page through RunQuery, stores the new start and end and calls runQuery.
 * runQuery lets one load run at a time through periodVM.IsWorking, loads the contractor and
 * activity lists once, then calls loadPicks to fill both grids. A period set while a load runs is
 * loaded when that load ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Dorrafen.Report.OfficeOpenXml;
using Dorrafen.Report.Wpf;
using Yummy.App;
using GalviVan;
using GalviVan.UI;
using Yummy.Contractors;
using Yummy.Picking;
using Yummy.Report;
using Yummy.Types;
using Yummy.Work;
using ZensaRix.CommonViews;
using System.Collections.Concurrent;
using System.Windows;


namespace ZensaRix.Performance
{
	public class FarmStatsViewModel : NavigationViewModelBase, ILoadByDate
	{
		private readonly IMessageStream messageStream;
		private readonly ICachedSeasonQuery<DailyPickingStats> pickStatsQuery;
		private readonly IWorkQuery workQuery;
		private readonly IContractorQuery contractorQuery;
		private ObservableCollection<TimesheetActivity> activities;
		private ObservableCollection<TimesheetActivity> allActivities;
		private ObservableCollection<Contractor> contractors;
		private PeriodViewModel periodVM;
		private bool hasStarted;
		private readonly FarmAppSettings appSettings;
		private readonly IAppConfig localUserConfig;
		private bool hasBegun;

    /// <summary>
    /// Only the period view model is created here; the query services, collections, ContractorList
    /// and ExportCommand stay null.
    /// </summary>
    public FarmStatsViewModel()
    {
			
			periodVM = new PeriodViewModel();
    }

		public FarmStatsViewModel(
			ICachedSeasonQuery<DailyPickingStats> pickStatsQuery,
			IContractorQuery contractorQuery,
			IWorkQuery workQuery,
			FarmAppSettings appSettings,
			IMessageStream messageStream,
			IAppConfig localUserConfig
		)
		{
			this.Title = "Activity";
			this.pickStatsQuery = pickStatsQuery;
			this.contractorQuery = contractorQuery;
			this.workQuery = workQuery;
			this.appSettings = appSettings;
			this.messageStream = messageStream;
      ExportCommand = new DelegateCommand(ExecuteExport, CanExecuteExport);
			this.localUserConfig = localUserConfig;
			activities = new ObservableCollection<TimesheetActivity>();
			allActivities = new ObservableCollection<TimesheetActivity>();
			contractors = new ObservableCollection<Contractor>();
			ContractorList = new ListCollectionView(contractors);
			periodVM = new PeriodViewModel();
			this.periodVM.Add24HoursToEndTime = false;
			// Every period the user sets comes through onPeriodChanged, which starts a load.
			periodVM.PeriodChanged.Subscribe(onPeriodChanged);
			ExportCommand = new DelegateCommand(ExecuteExport, CanExecuteExport);
		}

		public ObservableCollection<FarmPickStat> PickStats { get; } = new();
    public ObservableCollection<DailyPickingDto> DailyPickings { get; } = new();

		public string Message
		{
			get { return message; }
			set
			{
				message = value;
				OnPropertyChanged(nameof(Message));
				OnPropertyChanged(nameof(HasMessage));
			}
		}

		public bool HasMessage
		{
			get { return !string.IsNullOrEmpty(message); }
		}

    public string PickMessage
    {
      get => pickMessage;
      private set
      {
        pickMessage = value;
        OnPropertyChanged(nameof(PickMessage));
      }
    }

    public bool IsWorking
    {
      get => periodVM.IsWorking;
    }

    public PeriodViewModel PeriodVM
    {
      get => periodVM;
    }

		public ListCollectionView ContractorList { get; private set; }
		/// <summary>
		/// Guards the test and set of periodVM.IsWorking in runQuery, so two loads cannot both
		/// start.
		/// </summary>
		private object lockObj = new();
    public DelegateCommand ExportCommand { get; private set; }

    private async void ExecuteExport()
    {
			// One sheet as the page shows it: the per-unit totals, a blank row, then the daily pickings.
			var rows = new List<object>();
			rows.Add(new[] { "Location", "Division", "Unit", "Kgs", "Outers", "Inners", "$/kg", "$/outer", "$/inner" });
			foreach (var s in PickStats)
				rows.Add(new object[] { s.LocationName, s.DivisionCode, s.UnitName, s.Kgs, s.OuterCount, s.InnerCount, s.RatePerKg, s.RatePerOuter, s.RatePerInner });
			rows.Add(new object[0]);
			rows.Add(new[] { "WorkDate", "Division", "Location", "Unit", "Kgs", "Outers", "Inners", "Outer", "Inner", "Rate", "PayBy" });
			foreach (var d in DailyPickings)
				rows.Add(new object[] { d.WorkDate, d.DivisionName, d.LocationName, d.UnitName, d.KgsPicked, d.OutersPicked, d.InnersPicked, d.OuterContainerName, d.InnerContainerName, d.Rate, d.PayBy });

			try
			{
				var filler = new Dorrafen.Report.OfficeOpenXml.Fillers.ExcelEnumerableFiller();
				// The file name holds the period bounds, so each period gets its own file name.
				string file = Dorrafen.Report.Wpf.WpfReportingService.PrepareOutputFilePath($"FarmStats_{periodVM.FromDate:yyyy-MM-dd}_{periodVM.ToDate:yyyy-MM-dd}.xlsx", appSettings.OutputFolder);
				bool isOk;
				using (var output = new System.IO.FileStream(file, System.IO.FileMode.Create))
					isOk = await filler.FillAsync(null, new Dictionary<string, object> { { "rows", rows } }, output);
				if (isOk)
					System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file) { UseShellExecute = true });
			}
			catch (Exception ex)
			{
				Message = "ERROR!! " + ex.Message;
			}
		}

    private bool CanExecuteExport()
    {
      return true;
    }

		/// <summary>
		/// Sets the week that holds workDate as the period, then loads it through onPeriodChanged
		/// with the week's start and the day before the next week starts.
		/// </summary>
		public async Task RunQuery(DateTime workDate)
		{
			var week = YummyWeek.FromDate(workDate);
			PeriodVM.SetPeriod(week.Date, week.Date.AddDays(6));
			onPeriodChanged((week.Date, week.GetNextWeek().Date.AddDays(-1)));
    }

    public override void OnNavigatedTo()
    {
      base.OnNavigatedTo();

      // runQuery does nothing until hasBegun is true, so periods set before the first navigation
      // are only stored; the first navigation loads the current week.
      if (! this.hasBegun)
      {
        hasBegun = true;
        if (!periodVM.IsWorking)
					RunQuery(DateTime.Today);
      }
    }

    /// <summary>
    /// Called after each change of IsWorking so the export button and the IsWorking binding
    /// refresh.
    /// </summary>
    private void raise()
    {

      ExportCommand.RaiseCanExecuteChanged();
      OnPropertyChanged("IsWorking");
    }
    private async Task loadLists()
    {
      // The lists are loaded only while no contractor is held, so after a failed fetch the next
      // load tries again.
      if (contractors == null || contractors.Count == 0)
      {
				Message = "Initialising...";
        try
        {
          var ctask = contractorQuery.GetAllAsync();
          var atask = workQuery.GetActivitiesAsync();
          await Task.WhenAll(ctask, atask);
          var cons = (await ctask).OrderBy(a => a.ContractorName);
          var all = (await atask).OrderBy(a=>a.Category).ThenBy(b=>b.Order).ThenBy(c=>c.Description);
          // activities skips archived entries, while allActivities keeps every entry in the same
          // order.
          var noArchived = all.Where(a=>!a.Archived);
					foreach(var con in cons)
						contractors.Add(con);
					foreach (TimesheetActivity ta in noArchived)
						activities.Add(ta);
					foreach (TimesheetActivity ta in all)
						allActivities.Add(ta);
				}
        catch(Exception ex)
        {
          Message = "ERROR!! " + ex.Message;
          // Keeps the error visible for 5 seconds before the message is cleared below.
          await Task.Delay(5000);
        }
        Message = null;
      }
    }

    private async void onPeriodChanged((DateTime, DateTime) period)
    {
      // The fields are set before the load is awaited, so they always hold the latest period
      // requested; runQuery and loadPicks compare against them to detect a newer period.
      startTime = period.Item1;
      endTime = period.Item2;
			await filterChanged();
    }

		/// <summary>
		/// The latest period requested, set only by onPeriodChanged.
		/// </summary>
		private DateTime startTime;
		private DateTime endTime;
		private string message;
    private string pickMessage;

    private async Task runQuery(DateTime startTime, DateTime endTime, int? contractorId)
		{
			// A cheap check before the lock; the check is repeated under the lock because another
			// call can set IsWorking between the two.
			if(!hasBegun || periodVM.IsWorking) 
				return;
			lock (lockObj)
			{
				if (periodVM.IsWorking)
					return;
				periodVM.IsWorking = true;
			}
			raise();
			await loadLists();

			Message = "Loading...";
			try
			{
        await Task.WhenAll(
          loadPicks(startTime, endTime, false)
        );
      }
			catch (Exception ex)
			{
				Message = "ERROR!! " + ex.Message;
				await Task.Delay(5000);
			}
			// This line is reached after a caught error as well, so a failed load does not block
			// later periods. During the load and the 5 second error delay IsWorking stays true, so
			// a period set in that time is not started then; it is loaded below.
			periodVM.IsWorking = false;
      raise();
			Message = null;
			// A period set while this load ran is loaded now, so its grids are not left empty.
			if (startTime != this.startTime || endTime != this.endTime)
				await runQuery(this.startTime, this.endTime, readContractorFilter());
		}

    private async Task filterChanged()
    {
      var contractorId = readContractorFilter();
			await runQuery(startTime, endTime, contractorId);
		}

    /// <summary>
    /// The contractor currently selected in ContractorList, or null when none is selected.
    /// </summary>
    private int? readContractorFilter()
		{
      return (ContractorList.CurrentItem as Contractor)?.Id;			
		}

    private async Task loadPicks(DateTime from, DateTime to, bool refresh)
    {
      PickStats.Clear();
      DailyPickings.Clear();
      PickMessage = "loading...";

      var points = await pickStatsQuery.GetDateRangeAsync(from, to, refresh);
      // If a newer period was requested while the query ran, these results are dropped, leaving
      // the grids empty and PickMessage at "loading..."; runQuery then loads the newer period.
      if (from != startTime || to != endTime)
        return;

      // Rows of the same division and unit sit together, then by rate, then by date.
      var dailies = DailyPickingDto.FromStats(points).OrderBy(a=>a.DivisionCode).ThenBy(a=>a.UnitName).ThenBy(a=>a.Rate).ThenBy(a=>a.WorkDate);
			DailyPickings.Clear();
      foreach (var picking in dailies)
				DailyPickings.Add(picking);
			// Each distinct location and division pair gives one block of summary rows, ordered by
			// division and then by location.
			var divLocs = points.Select(a => (a.LocationName, a.DivisionCode)).Distinct().OrderBy(a => a.DivisionCode).ThenBy(a => a.LocationName);
			var summaries = new List<FarmPickStat>();
			foreach (var dloc in divLocs)
			{
				// A zero total quantity is replaced by int.MaxValue, so the divisor is never zero.
				// For example, cost 100 over 0 kg gives 100 / int.MaxValue, which is close to zero.
				var grouped = points.Where(a => a.LocationName == dloc.LocationName && a.DivisionCode == dloc.DivisionCode).SelectMany(a => a.UnitStats).GroupBy(g => new { g.UnitName, })
					.Select(g => new FarmPickStat(dloc.LocationName, dloc.DivisionCode, g.Key.UnitName, g.Sum(p => p.KgsPicked), g.Sum(p => p.OutersPicked), g.Sum(p => p.InnersPicked),
					g.Sum(p => p.Cost) / (g.Sum(p => p.KgsPicked) is var tK && tK != 0 ? tK : int.MaxValue), 
					g.Sum(p => p.Cost) / (g.Sum(p => p.OutersPicked) is var tO && tO != 0 ? tO : int.MaxValue), 
					g.Sum(p => p.Cost) / (g.Sum(p => p.InnersPicked) is var tI && tI != 0 ? tI : int.MaxValue)))
					.OrderBy(a => a.UnitName);
				summaries.AddRange(grouped);
			}
			// Cleared again before the rows are added, in case rows were added while the query was
			// awaited.
			PickStats.Clear();
			foreach (var s in summaries)
			{
				PickStats.Add(s);
			}
      // Clearing PickMessage marks a finished load; an early return above leaves it at
      // "loading...".
      PickMessage = "";
    }
	}
}
