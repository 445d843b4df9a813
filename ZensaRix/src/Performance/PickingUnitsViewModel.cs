/*
 * Loads one day's picking for review, rate approval, and lunch and clock corrections. RunQuery
 * fetches reference lists, org config, the day's stats per division and location, picker times,
 * weigh-ins and warnings, and builds per-picker detail. Moving the current row of DailyPickingsCV
 * then runs LoadPicking, which narrows that detail to the row's division and location, fills
 * PerfResults, and works out totals, costs, rates and pay shares. Rate edits on unit stats reach
 * setRate, which reapplies rates to every picker. Commands send messages through messageStream and
 * report outcomes in message properties, while stillLoadingEverything stops selection events from
 * starting a second load during a load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Dorrafen.Report;
using Dorrafen.Report.Wpf;
using Yummy.Agronomy;
using Yummy.App;
using Yummy.Central;
using GalviVan;
using GalviVan.DataStore;
using GalviVan.Picking;
using GalviVan.UI;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.Financial;
using Yummy.Picking;
using Yummy.Serialisation;
using Yummy.List;
using Yummy.Performance;
using Yummy.Types;
using Yummy.Work;
using System.Diagnostics;
using System.ComponentModel;
using System.IO;

namespace ZensaRix.Performance
{
    /// <summary>
    /// Holds two layers of state. The day layer is filled by RunQuery: dailyPickings, daydata,
    /// dayWeighIns, dayPickerTimes and employees. The session layer is filled by LoadPicking for
    /// the current row: SelectedPicking, PerfResults, WeighIns, PickerTimes, currentContractors and
    /// subscriptions. clearDay empties the first layer and clearBelow the second, and a new day
    /// clears both before loading.
    /// </summary>
    public class PickingUnitsViewModel : NavigationViewModelBase, ILoadByDate
    {
        public const string PayByTrayKey = "payByTray";

        /// <summary>
        /// Services injected by the second constructor. The parameterless constructor leaves every
        /// one of them null, so no query or command can run on an instance built that way.
        /// </summary>
        private readonly DailyPickingWebQuery pickStatsQuery;
        private readonly IPickingQuery pickingQuery;
        private readonly IFieldQuery fieldQuery;
        private readonly ICultivarQuery cultivarQuery;
        private readonly ILocationQuery locationQuery;
        private readonly IDivisionQuery divisionQuery;
        private readonly IEmployeeQuery employeeQuery;
        private readonly IContractorQuery contractorQuery;
        /// <summary>
        /// Read only by ExecuteDataEntryIsFun, which hands every tray definition to the manual
        /// input view model as punnets.
        /// </summary>
        private readonly SimpleLocalQuery<TrayDefinition, int> trayDefinitionQuery;
        private readonly IPerformanceQuery q;
        private readonly IMessageStream messageStream;
        private readonly IOrgConfigQuery configQuery;
        private readonly FarmAppSettings app;
        private readonly IAppConfig localConfig;

        /// <summary>
        /// True from ExecuteApprove until ExecuteSubmit finishes. While it is set, Approve and
        /// ConfirmLunch report they cannot run and Submit reports it can. LoadPicking resets it for
        /// each new session.
        /// </summary>
        private bool isApproving;
        /// <summary>
        /// Set while RunQuery or LoadPicking runs. DailyPickingsCV_CurrentChanged returns early
        /// while it is set, so rows added during a load do not start a nested LoadPicking, and
        /// RunQuery itself returns at once if a load is already under way.
        /// </summary>
        private bool stillLoadingEverything;
        /// <summary>
        /// Org config for WorkDate, read by LoadLists. When it is null, the wages are zero,
        /// CostAtHourly stays null, reCalculateRate does nothing and no lunch is suggested.
        /// </summary>
        private OrgConfig config;
        /// <summary>
        /// Pickers chosen in the results grid, where null stands for all of PerfResults. The lunch
        /// and clock-snap commands act on this set, and LoadPicking resets it to null for every
        /// session.
        /// </summary>
        private PerfPickerPayUnits[] selectedPickers;
        /// <summary>
        /// Pseudo contractor with Id -1, placed first in ContractorCV. ExecuteExportReport reads Id
        /// -1 as no contractor filter.
        /// </summary>
        private Contractor contractorAll;
        /// <summary>
        /// contractors and cultivars are fetched only on the first LoadLists call, which checks
        /// contractors for null, and are kept for the life of this instance.
        /// </summary>
        private Contractor[] contractors;
        /// <summary>
        /// Only the employees with at least one weigh-in on WorkDate; RunQuery rebuilds it.
        /// </summary>
        private EmployeeSummary[] employees;
        /// <summary>
        /// Fields for the season of WorkDate. They are fetched again on every RunQuery because the
        /// season depends on the date.
        /// </summary>
        private Field[] fields;
        private Cultivar[] cultivars;
        private IDisposable[] subscriptions;
        /// <summary>
        /// Pay-by setting keyed by division, location id and unit name, fetched once by LoadLists.
        /// ExecuteChangePayBy edits it in memory, and those edits carry over to later dates in
        /// RunQuery. Export passes every entry on.
        /// </summary>
        private List<(int PayBy, string Div, int LocId, string Unit)> paybys;
        /// <summary>
        /// Shared task that merges a burst of RateChanged events into one setRate run; null means
        /// no run is pending.
        /// </summary>
        private Task settingRatesTask;
        private ObservableCollection<DailyPickingStats> dailyPickings;
        /// <summary>
        /// Per-picker detail for the whole day, tagged with division code (Item1) and location id
        /// (Item2). LoadPicking keeps only the tuples that match the current row.
        /// </summary>
        private (string, int, PerfPickerUnits)[] daydata;
        /// <summary>
        /// dayWeighIns and dayPickerTimes hold the whole day, while WeighIns and PickerTimes hold
        /// only the part for the current session.
        /// </summary>
        private IEnumerable<PickingWeighInStats> dayWeighIns;
        private IEnumerable<PickingWeighInStats> weighIns;
        private IEnumerable<PickerTime> dayPickerTimes;
        private IEnumerable<PickerTime> pickerTimes;
        private ScreenContextMode screenMode;
        private SessionBodyMode bodyMode;
        private object sessionBodyVM;
        private ObservableCollection<Contractor> currentContractors;
        private ManualInputViewModel manualInputVM;
        private string messageSnap;
        private DateTime clockOnParsed;
        /// <summary>
        /// Raw text typed for a new clock-on or clock-off time. Each set parses it again into the
        /// matching parsed field and ok flag.
        /// </summary>
        private string clockOnInput;
        private DateTime clockOffParsed;
        private string clockOffInput;

        /// <summary>
        /// Unit totals across every row of the day, not just the current session.
        /// displayPeriodTotals rebuilds it after each RunQuery.
        /// </summary>
        public ObservableCollection<WorkSessionUnit> WorkUnitTotals { get; private set; } = new ObservableCollection<WorkSessionUnit>();

        /// <summary>
        /// Held only while unit_RateChanged decides whether to create settingRatesTask.
        /// </summary>
        private object lockObject = new object();

        /// <summary>
        /// Sets fixed values on the display properties and adds two rows, so bound views have
        /// content without any service. It creates no commands and attaches no CurrentChanged
        /// handler, so choosing a row loads nothing.
        /// </summary>
        public PickingUnitsViewModel()
        {
            WorkDate = System.DateTime.Today;
            dailyPickings = new ObservableCollection<DailyPickingStats>();
            DailyPickingsCV = new System.Windows.Data.ListCollectionView(dailyPickings);
            PerfResults = new ObservableCollection<PerfPickerPayUnits>();
            PerfResultsCV = new System.Windows.Data.ListCollectionView(PerfResults);

            WorkHours = 1_203;

            TotalKilos = 6_938;
            AverageRubbish = 0.13M;
            PickerCount = 48;
            PickCost = 392_394;
            CostAtHourly = 41_000;
            CanHandlePayroll = true;
            IsApproved = true;
            ApprovedBy = "alex";
            ApprovedAt = System.DateTimeOffset.Now.AddDays(-1.2);
            ApprovedNotes = "Good work everybody.";

            SelectedLunchersMessage = "For all pickers:";
            CalculatedLunch = 0.6f;
            ShouldSetLunch = true;

            PickersAboveAverage = 0.2f;
            AboveAveragePicked = 0.3f;
            PickersAboveCasual = 0.4f;
            AboveCasualPicked = 0.6f;

            dailyPickings.Add(
                new DailyPickingStats(
                    System.DateTime.Today,
                    "S", "Strawbs", 1,
                    "Tunnels",
                    new PickingUnitStats[] {
                        new PickingUnitStats(
                            1, "Strawbs", 1_409.1m, 400, 0, 0,
                            0.89m, "Tray", "Punnet")
                        },
                    2018));

            dailyPickings.Add(
                new DailyPickingStats(
                    System.DateTime.Today,
                    "S", "Strawbs", 1,
                    "Ground",
                    new PickingUnitStats[] {
                        new PickingUnitStats(
                            1, "Strawbs", 503.3m, 100, 0, 0,
                            1.21m, "Tray", "Punnet")
                    },
                    2018));
        }

        /// <summary>
        /// Wires both collection views and all the commands. Only the CurrentChanged handler of
        /// DailyPickingsCV does any work, and it drives session loading. Nothing is loaded here;
        /// RunQuery has to be called with a date first.
        /// </summary>
        public PickingUnitsViewModel(
        IMessageStream messageStream,
            IPerformanceQuery q,
            DailyPickingWebQuery pickStatsQuery,
            IPickingQuery pickingQuery,
            IFieldQuery fieldQuery,
            ICultivarQuery cultivarQuery,
            IEmployeeQuery employeeQuery,
            IContractorQuery contractorQuery,
            IOrgConfigQuery configQuery,
            FarmAppSettings app,
            IAppConfig localConfig,
            ILocationQuery locationQuery,
            IDivisionQuery divisionQuery,
            SimpleLocalQuery<TrayDefinition, int> trayDefinitionQuery)
        {
            this.Title = "Old Picking Page";
            this.messageStream = messageStream;
            this.q = q;
            this.app = app;
            this.pickStatsQuery = pickStatsQuery;
            this.pickingQuery = pickingQuery;
            this.fieldQuery = fieldQuery;
            this.cultivarQuery = cultivarQuery;
            this.employeeQuery = employeeQuery;
            this.contractorQuery = contractorQuery;
            this.configQuery = configQuery;
            this.localConfig = localConfig;
            this.locationQuery = locationQuery;
            this.divisionQuery = divisionQuery;
            this.trayDefinitionQuery = trayDefinitionQuery;

            dailyPickings = new ObservableCollection<DailyPickingStats>();
            DailyPickingsCV = new System.Windows.Data.ListCollectionView(dailyPickings);
            DailyPickingsCV.CurrentChanged += DailyPickingsCV_CurrentChanged;
            PerfResults = new ObservableCollection<PerfPickerPayUnits>();
            PerfResultsCV = new System.Windows.Data.ListCollectionView(PerfResults);
            PerfResultsCV.CurrentChanged += PerfResultsCV_CurrentChanged;

            ApproveCommand = new DelegateCommand(ExecuteApprove, CanExecuteApprove);
            SubmitRateCommand = new DelegateCommand(ExecuteSubmit, CanExecuteSubmit);
            ChangePayByCommand = new DelegateCommand<PickingUnitStatsVM>(ExecuteChangePayBy);
            AdjustUpCommand = new DelegateCommand<PickingUnitStatsVM>(ExecuteAdjustUp);
            AdjustDownCommand = new DelegateCommand<PickingUnitStatsVM>(ExecuteAdjustDown);
            EditAvgTrayCommand = new DelegateCommand<PickingUnitStatsVM>(ExecuteEditAvgTray);
            CallTheDetectiveCommand = new DelegateCommand(ExecuteDetective);
            DataEntryIsFunCommand = new DelegateCommand(ExecuteDataEntryIsFun);
            FunctionCloseCommand = new DelegateCommand(ExecuteFunctionClose);
            // Checked once, against the payroll permission. The later enablement checks in
            // CanExecuteApprove and CanExecuteConfirmLunch use role membership instead.
            CanHandlePayroll = app.FarmUser.HasPermission("payroll");
            PickersSelectedCommand = new DelegateCommand<object>(ExecutePickersSelected);
            ConfirmLunchCommand = new DelegateCommand(ExecuteConfirmLunch, CanExecuteConfirmLunch);
            ExportReportCommand = new DelegateCommand(ExecuteExportReport, CanExecuteExport);
            SetClockOnCommand = new DelegateCommand(ExecuteSnapOn);
            SetClockOffCommand = new DelegateCommand(ExecuteSnapOff);
            selectedPickers = null;

            // Report names as strings. ExecuteExportReport chooses its output by comparing the
            // current item with fixed names.
            ReportCV = new System.Windows.Data.ListCollectionView(ReportPicking.ReportNames);

            currentContractors = new ObservableCollection<Contractor>();
            ContractorCV = new System.Windows.Data.ListCollectionView(currentContractors);

            // Added ahead of the session's contractors on every LoadPicking, so the contractor
            // list starts on all employers.
            contractorAll = Contractor.CreateEmpty(-1, "All employers");
        }

        /// <summary>
        /// Runs whenever the current row moves. It empties the session first, so stale pickers
        /// never show against a new row, and it drops the old rate subscriptions. It then loads the
        /// new row, or leaves SelectedPicking null when there is no current row.
        /// </summary>
        private async void DailyPickingsCV_CurrentChanged(object sender, System.EventArgs e)
        {
            // Ignored while a load runs. RunQuery lowers the flag just before moving to the first
            // row, so that move is handled here.
            if (stillLoadingEverything) { return; }
            clearBelow();

            // unsubscribe to pick rate changes

            if (subscriptions != null)
            {
                // Disposing stops the previous row's unit stats from calling unit_RateChanged once
                // they are no longer shown.
                Array.ForEach(subscriptions, a =>
                {
                    a.Dispose();
                });
                subscriptions = new IDisposable[0];
            }

            // CurrentItem is null when the list is empty or has just been cleared by clearDay.
            if (DailyPickingsCV.CurrentItem is DailyPickingStats cur)
            {
                await LoadPicking(cur);
            }
            else
            {
                SelectedPicking = null;
            }

            OnPropertyChanged(nameof(SelectedPicking));
        }

        /// <summary>
        /// Debounces rate edits. The first event creates settingRatesTask under lockObject, and
        /// events that arrive during its 100 ms delay find it and await the same task. Each
        /// awaiting handler clears the field afterwards. Three edits within 100 ms therefore give
        /// one setRate run.
        /// </summary>
        private async void unit_RateChanged(PickingUnitStatsVM unit)
        {
            if (settingRatesTask == null)
            {
                lock (lockObject)
                {
                    // Checked again inside the lock, so two events that both saw null create only
                    // one task.
                    if (settingRatesTask == null)
                    {
                        settingRatesTask = setRate();
                    }
                }
            }

            await settingRatesTask;
            settingRatesTask = null;
        }

        /// <summary>
        /// Waits 100 ms so a run of edits collapses into one pass. It then recomputes the unit
        /// ratios and pushes the rates to every picker in PerfResults.
        /// </summary>
        private async Task setRate()
        {
            await Task.Delay(100);
            SelectedPicking.RecalculateRatios();
            // If any unit still lacks a rate, every picker's rate is cleared and the pay shares go
            // null, which also hides them through ShowPayStats. PickCost keeps its last value in
            // this branch.
            if (SelectedPicking.UnitStats.Any(a => !a.Rate.HasValue))
            {
                for (int i = 0; i < PerfResults.Count; i++)
                {
                    PerfResults[i].SetPayRate(null);
                }
                calculatePayStats(null);
            }
            else
            {
                // With every unit rated, the same rate set goes to every picker. PickCost then
                // becomes the sum of their pay and the pay shares are worked out again.
                var rates = SelectedPicking.GetRates();

                for (int i = 0; i < PerfResults.Count; i++)
                {
                    PerfResults[i].SetPayRate(rates);
                }

                PickCost = PerfResults.Sum(a => a.Pay);
                this.OnPropertyChanged(nameof(PickCost));
                calculatePayStats(PerfResults);
            }
        }

        private void PerfResultsCV_CurrentChanged(object sender, System.EventArgs e)
        { }

        public System.Windows.Data.ListCollectionView DailyPickingsCV { get; private set; }

        public IEnumerable<PickingWeighInStats> WeighIns
        {
            get
            {
                return weighIns;
            }
            set
            {
                weighIns = value;
                OnPropertyChanged(nameof(WeighIns));
            }
        }

        public IEnumerable<PickerTime> PickerTimes
        {
            get
            {
                return pickerTimes;
            }
            set
            {
                pickerTimes = value;
                OnPropertyChanged(nameof(PickerTimes));
            }
        }

        public DailyPickingStatsVM SelectedPicking { get; private set; }

        /// <summary>
        /// Groups the day's rows by their heaviest outer name and takes the name whose rows picked
        /// the most kilograms, lower-cased. Rows named tray with 900 and 200 kg against bin with
        /// 400 kg give "tray". An empty day, or a winning group with a null name, yields
        /// "container".
        /// </summary>
        public string MainOuterName
        {
            get
            {
                if (dailyPickings == null || dailyPickings.Count == 0) { return "container"; }
                return (dailyPickings
                    .GroupBy(p => p.HeaviestOuterName)
                    .OrderByDescending(g => g.Sum(a => a.KgsPicked))
                    .Select(g => new { n = g.Key })
                    .FirstOrDefault()?.n ?? "Container").ToLower();
            }
        }

        /// <summary>
        /// Pluralises the main outer name and lower-cases the result for use in labels.
        /// </summary>
        public string MainOuterNamePlural
        {
            get
            {
                return PunnetType.Pluralise(MainOuterName).ToLower();
            }
        }

        /// <summary>
        /// Sum of outers over the day, formatted with group separators and no decimals, so 12345
        /// shows as 12,345 in a culture that uses commas. It is null when dailyPickings is null.
        /// </summary>
        public string MainOuterCount
        {
            get
            {
                return dailyPickings?.Sum(a => a.OutersPicked).
                    ToString("N0");
            }
        }

        public string DayKgs
        {
            get
            {
                return dailyPickings?.Sum(a => a.KgsPicked).ToString("N0");
            }
        }

        /// <summary>
        /// Midnight of the queried day, set by RunQuery. LoadPicking checks row dates against it
        /// and parseTime prefixes it.
        /// </summary>
        public System.DateTime WorkDate { get; private set; }

        public ObservableCollection<PerfPickerPayUnits> PerfResults { get; private set; }

        public System.Windows.Data.ListCollectionView PerfResultsCV { get; private set; }

        /// <summary>
        /// MinimumWage, CasualWage and PieceWorkWage come from config rounded to cents, or are zero
        /// without config. All three go into each PerfPickerPayUnits, and CasualWage and
        /// PieceWorkWage are the thresholds for the pay shares.
        /// </summary>
        public decimal MinimumWage { get; private set; }

        public decimal CasualWage { get; private set; }

        public decimal PieceWorkWage { get; private set; }

        public decimal? TotalKilos { get; private set; }

        public decimal? TotalOuters { get; private set; }

        public decimal? TotalInners { get; private set; }

        public double? WorkHours { get; private set; }

        /// <summary>
        /// AverageWorkHours is picking hours per picker and AverageClockedHours is clocked hours
        /// per picker; processPerfStats sets both.
        /// </summary>
        public double? AverageWorkHours { get; private set; }

        public double? AverageClockedHours { get; private set; }

        /// <summary>
        /// Average start and finish time of day over the session's pickers. ExecuteSnapOff compares
        /// a new finish time against StartTime.
        /// </summary>
        public System.DateTime? StartTime { get; private set; }

        public System.DateTime? FinishTime { get; private set; }

        public decimal? AverageRubbish { get; private set; }

        public int? PickerCount { get; private set; }

        string slunchTimeOverride;

        /// <summary>
        /// Raw lunch text; getLunchTimeOverride decides whether it counts. The setter only
        /// refreshes ConfirmLunchCommand and raises no change event. processCosts clears the
        /// backing field and raises the change.
        /// </summary>
        public string LunchTimeOverride
        {
            get
            {
                return slunchTimeOverride;
            }
            set
            {
                slunchTimeOverride = value;
                ConfirmLunchCommand.RaiseCanExecuteChanged();
            }
        }

        public decimal? PickCost { get; private set; }

        public decimal? CostAtHourly { get; private set; }

        public string ApprovedBy { get; private set; }

        public string ApprovedNotes { get; set; }

        public DateTimeOffset? ApprovedAt { get; private set; }

        public bool CanHandlePayroll { get; private set; }

        public bool IsApproved { get; private set; }

        public bool IsApproving { get { return isApproving; } }

        public string RateMessage { get; private set; }

        public string SelectedLunchersMessage { get; private set; }

        public bool IsConfirmingLunch { get; private set; }

        public float? CalculatedLunch { get; private set; }

        public bool ShouldSetLunch { get; private set; }

        public float? PickersAboveAverage { get; private set; }

        public float? AboveAveragePicked { get; private set; }

        public float? PickersAboveCasual { get; private set; }

        public float? AboveCasualPicked { get; private set; }

        /// <summary>
        /// True whenever calculatePayStats has produced figures, so that method raises it each time
        /// it runs.
        /// </summary>
        public bool ShowPayStats { get { return PickersAboveAverage != null; } }

        public bool IsMultiple { get { return dailyPickings != null && dailyPickings.Count > 1; } }

        /// <summary>
        /// ScreenMode, BodyMode and SessionBodyVM raise a change only when the value actually
        /// differs; SessionBodyVM compares by reference.
        /// </summary>
        public ScreenContextMode ScreenMode
        {
            get
            {
                return screenMode;
            }
            set
            {
                var isDiff = screenMode != value;
                screenMode = value;
                if (isDiff)
                    OnPropertyChanged(nameof(ScreenMode));
            }
        }

        public SessionBodyMode BodyMode
        {
            get
            {
                return bodyMode;
            }
            set
            {
                var isDiff = bodyMode != value;
                bodyMode = value;
                if (isDiff)
                    OnPropertyChanged(nameof(BodyMode));
            }
        }

        public object SessionBodyVM
        {
            get
            {
                return sessionBodyVM;
            }
            set
            {
                var isDiff = sessionBodyVM != value;
                sessionBodyVM = value;
                if (isDiff)
                    OnPropertyChanged(nameof(SessionBodyVM));
            }
        }

        public System.Windows.Data.ListCollectionView ReportCV { get; private set; }

        public System.Windows.Data.ListCollectionView ContractorCV { get; private set; }

        public string MessageSnap
        {
            get
            {
                return messageSnap;
            }
            set
            {
                messageSnap = value;
                OnPropertyChanged(nameof(MessageSnap));
            }
        }

        /// <summary>
        /// Parsed again on every change, so ClockOnOk follows the text as it is typed and gates
        /// ExecuteSnapOn.
        /// </summary>
        public string ClockOnInput
        {
            get
            {
                return clockOnInput;
            }
            set
            {
                clockOnInput = value;
                ClockOnOk = parseTime(value, out clockOnParsed);
                RaisePropertyChanged(nameof(ClockOnOk));
            }
        }

        public bool ClockOnOk { get; private set; }

        public string ClockOffInput
        {
            get
            {
                return clockOffInput;
            }
            set
            {
                clockOffInput = value;
                ClockOffOk = parseTime(value, out clockOffParsed);
                RaisePropertyChanged(nameof(ClockOffOk));
            }
        }

        public bool ClockOffOk { get; private set; }

        /// <summary>
        /// Prefixes the text with WorkDate as yyyy-MM-dd and parses it in the current culture, so
        /// only the time of day needs typing. In a culture that accepts am/pm, "4:30" gives 04:30
        /// on the work date and "4:30 pm" gives 16:30.
        /// </summary>
        private bool parseTime(string timestr, out DateTime time)
        {
            return DateTime.TryParse($"{WorkDate:yyyy-MM-dd} {timestr}", out time);
        }

        public DelegateCommand SetClockOnCommand { get; private set; }

        public DelegateCommand SetClockOffCommand { get; private set; }

        /// <summary>
        /// Moves the start time of each chosen picker (selectedPickers, or all of PerfResults) to
        /// the parsed clock-on time. It sends one SnapOnCommand carrying one timesheet id per
        /// picker and reports the outcome in MessageSnap. The loaded figures are not refreshed
        /// here.
        /// </summary>
        private async void ExecuteSnapOn()
        {
            if (ClockOnOk)
            {
                var ids = new List<int>();
                IEnumerable<PerfPickerPayUnits> perfs = selectedPickers == null ? PerfResults : selectedPickers;
                foreach (var p in perfs)
                {
                    var times = p.Pick.GetTimes();
                    // Prefers the picker's earliest time record with a positive length, so a
                    // zero-length entry does not receive the new start.
                    var tId = times
                        .Where(a => a.GetTimeSpan().TotalMinutes > 0)
                        .OrderBy(a => a.StartedAt)
                        .FirstOrDefault()?.TimesheetConsolidatedId;
                    // Falls back to the earliest record of any length. A picker with no records
                    // adds no id.
                    if (tId == null)
                    {
                        tId = times
                            .OrderBy(a => a.StartedAt)
                            .FirstOrDefault()?.TimesheetConsolidatedId;
                    }
                    if (tId != null)
                    {
                        ids.Add(tId.Value);
                    }
                }

                var cmd = new SnapOnCommand(Guid.NewGuid(), clockOnParsed, ids.ToArray());
                var rmsg = await messageStream.SendAsync(cmd);
                if (rmsg.Success)
                {
                    MessageSnap = "updated start time";
                }
                else
                {
                    MessageSnap = "error: " + rmsg.Message;
                }
            }
            else
            {
                MessageSnap = "invalid time";
            }
        }

        /// <summary>
        /// Moves the finish time of each chosen picker to the parsed clock-off time through one
        /// SnapOffCommand. A time before the session's average StartTime is refused with a hint,
        /// because a typed "4:30" parses as morning.
        /// </summary>
        private async void ExecuteSnapOff()
        {
            if (ClockOffOk)
            {
                if (StartTime != null && clockOffParsed < StartTime)
                {
                    MessageSnap = "finish time must be after start time. maybe add 'pm'.";
                    return;
                }
            }

            if (ClockOffOk)
            {
                var ids = new List<int>();
                IEnumerable<PerfPickerPayUnits> perfs = selectedPickers == null ? PerfResults : selectedPickers;
                foreach (var p in perfs)
                {
                    var times = p.Pick.GetTimes();
                    // Chooses, among the positive-length records that start before the new finish
                    // time, the one that finishes last.
                    var tId = times
                        .Where(a => a.GetTimeSpan().TotalMinutes > 0 &&
                            a.StartedAt < clockOffParsed)
                        .OrderBy(a => a.FinishedAt)
                        .LastOrDefault()?.TimesheetConsolidatedId;
                    // Falls back to the latest-finishing record of any kind. Pickers with no
                    // records are left out.
                    if (tId == null)
                    {
                        tId = times
                            .OrderBy(a => a.FinishedAt)
                            .LastOrDefault()?.TimesheetConsolidatedId;
                    }
                    if (tId != null)
                    {
                        ids.Add(tId.Value);
                    }
                }

                var cmd = new SnapOffCommand(Guid.NewGuid(), clockOffParsed, ids.ToArray());
                var rmsg = await messageStream.SendAsync(cmd);
                if (rmsg.Success)
                {
                    MessageSnap = "updated finish time";
                }
                else
                {
                    MessageSnap = "error: " + rmsg.Message;
                }
            }
            else
            {
                MessageSnap = "invalid time";
            }
        }

        public DelegateCommand ApproveCommand { get; private set; }

        public DelegateCommand SubmitRateCommand { get; private set; }

        public DelegateCommand<PickingUnitStatsVM> AdjustUpCommand { get; private set; }
        public DelegateCommand<PickingUnitStatsVM> AdjustDownCommand { get; private set; }
        public DelegateCommand<PickingUnitStatsVM> EditAvgTrayCommand { get; private set; }
        public DelegateCommand CallTheDetectiveCommand { get; private set; }
        public DelegateCommand DataEntryIsFunCommand { get; private set; }
        public DelegateCommand<PickingUnitStatsVM> ChangePayByCommand { get; private set; }

        public DelegateCommand<object> PickersSelectedCommand { get; private set; }

        public DelegateCommand ConfirmLunchCommand { get; private set; }

        public DelegateCommand FunctionCloseCommand { get; private set; }

        /// <summary>
        /// Toggles the unit's pay-by and records the new value in paybys for the current division
        /// and location, storing a null location as 0. It then recomputes ratios and rates straight
        /// away rather than through the debounce.
        /// </summary>
        private async void ExecuteChangePayBy(PickingUnitStatsVM unit)
        {
            unit.TogglePayBy(2);
            // When no entry matches, FirstOrDefault yields the default tuple, and Remove only
            // removes something if the list holds such an entry. The new value is therefore
            // normally just appended.
            var oldPayBy = paybys.FirstOrDefault(a => a.Unit == unit.UnitName &&
                a.Div == SelectedPicking.DivisionCode &&
                a.LocId == SelectedPicking.LocationId.GetValueOrDefault());
            paybys.Remove(oldPayBy);
            paybys.Add((unit.PayBy, SelectedPicking.DivisionCode, SelectedPicking.LocationId.GetValueOrDefault(), unit.UnitName));
            SelectedPicking.RecalculateRatios();
            await setRate();
        }

        /// <summary>
        /// Raises the unit rate by one cent, counting a null rate as 0, so the first press gives
        /// 0.01. All picker rates are then recomputed at once.
        /// </summary>
        private async void ExecuteAdjustUp(PickingUnitStatsVM unit)
        {
            var diff = 0.01M;
            var res = unit.Rate.GetValueOrDefault() + diff;
            unit.Rate = res;
            SelectedPicking.RecalculateRatios();
            await setRate();
        }

        /// <summary>
        /// Lowers the unit rate by one cent, counting a null rate as 0, so one press from null
        /// gives -0.01. All picker rates are then recomputed.
        /// </summary>
        private async void ExecuteAdjustDown(PickingUnitStatsVM unit)
        {
            var diff = -0.01M;
            var res = unit.Rate.GetValueOrDefault() + diff;
            unit.Rate = res;
            SelectedPicking.RecalculateRatios();
            await setRate();
        }

        /// <summary>
        /// Toggles the tray weights panel for a unit. Pressing again for the unit already shown
        /// closes the panel and returns to the ranking view. Otherwise a new panel opens with that
        /// unit's weigh-ins from the current session.
        /// </summary>
        private async void ExecuteEditAvgTray(PickingUnitStatsVM unit)
        {
            var weighIns = WeighIns.Where(a => a.UnitName == unit.UnitName);
            if (SessionBodyVM is PickingTrayWeightsViewModel weightsVm &&
                weightsVm.UnitName == unit.UnitName)
            {
                SessionBodyVM = null;
                BodyMode = SessionBodyMode.RankingState;
            }
            else
            {
                SessionBodyVM = new PickingTrayWeightsViewModel(unit, weighIns, messageStream);
                BodyMode = SessionBodyMode.BodyFunctionState;
            }
        }

        /// <summary>
        /// Opens the detective panel over all weigh-ins of the current session.
        /// </summary>
        private void ExecuteDetective()
        {
            SessionBodyVM = new DetectiveViewModel(WeighIns, messageStream);
            BodyMode = SessionBodyMode.BodyFunctionState;
        }

        /// <summary>
        /// Fetches locations, divisions and tray definitions on every call but creates
        /// ManualInputViewModel only once. Later calls reuse that instance, passing it none of the
        /// newly fetched lists and only repeating Load(WorkDate).
        /// </summary>
        private async void ExecuteDataEntryIsFun()
        {
            var locations = await locationQuery.GetAllAsync();
            var divisions = await divisionQuery.GetAllAsync();
            var punnets = await trayDefinitionQuery.GetAllAsync();
            if (manualInputVM == null)
            {
                manualInputVM = new ManualInputViewModel(
                    messageStream,
                    locations, divisions, fields, cultivars, punnets, app
                );
            }
            // since the dialog can be re-used, set up the date (with possibility change from what is was first time)
            manualInputVM.Load(WorkDate);

            SessionBodyVM = manualInputVM;
            BodyMode = SessionBodyMode.BodyFunctionState;
        }

        /// <summary>
        /// Closes any side panel and returns to the ranking view.
        /// </summary>
        private void ExecuteFunctionClose()
        {
            SessionBodyVM = null;
            BodyMode = SessionBodyMode.RankingState;
        }

        /// <summary>
        /// Only switches into approving mode; nothing is sent until ExecuteSubmit. It needs a
        /// current session in which every unit has a rate. IsApproved goes false while editing, and
        /// the three commands check their state again, which enables Submit.
        /// </summary>
        private void ExecuteApprove()
        {
            if (SelectedPicking == null ||
                !SelectedPicking.UnitStats.All(a => a.Rate != null)) { return; }

            isApproving = true;
            IsApproved = false;
            OnPropertyChanged(nameof(IsApproved));
            OnPropertyChanged(nameof(IsApproving));
            ApproveCommand.RaiseCanExecuteChanged();
            SubmitRateCommand.RaiseCanExecuteChanged();
            ConfirmLunchCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Enabled only outside approving mode, with pickers loaded, for a farm user in the Payroll
        /// role or an app user in SuperUser, and with a rate on every unit.
        /// </summary>
        private bool CanExecuteApprove()
        {
            if (isApproving) { return false; }

            if (PerfResults == null || PerfResults.Count == 0) { return false; }
            if (!app.FarmUser.IsInRole("Payroll") &&
                !app.YummyUser.IsInRole("SuperUser")) { return false; }
            if (SelectedPicking == null ||
                !SelectedPicking.UnitStats.All(a => a.Rate != null)) { return false; }

            return true;
        }

        /// <summary>
        /// Sends the approved unit rates with the user, time, lunch override and notes. Division
        /// code and location fall back to GENERAL and 1, the same defaults LoadPicking uses when
        /// reading approved rates back. On success it records approver and time and saves the unit
        /// ratios locally. After a send, the message stays for two seconds before approving mode
        /// ends.
        /// </summary>
        private async void ExecuteSubmit()
        {
            if (SelectedPicking != null)
            {
                var approvedRates = SelectedPicking.GetApprovedRates();
                ApproveCommand.RaiseCanExecuteChanged();
                SubmitRateCommand.RaiseCanExecuteChanged();

                var cmd = new ApprovePickRatesCommand(
                    Guid.NewGuid(),
                    WorkDate, approvedRates,
                    app.YummyUser.Username, DateTimeOffset.Now,
                    getLunchTimeOverride(),
                    ApprovedNotes,
                    SelectedPicking.DivisionCode ?? "GENERAL",
                    SelectedPicking.LocationId.GetValueOrDefault(1));

                RateMessage = "setting rate...";
                OnPropertyChanged(nameof(RateMessage));

                var rmsg = await messageStream.SendAsync(cmd);

                if (!rmsg.Success)
                {
                    RateMessage = rmsg.Message;
                    OnPropertyChanged(nameof(RateMessage));
                }
                else
                {
                    ApprovedBy = cmd.ApprovedBy;
                    ApprovedAt = cmd.ApprovedAt;
                    await SaveRatios(localConfig, SelectedPicking);
                }

                await Task.Delay(2000);
            }

            RateMessage = "";
            OnPropertyChanged(nameof(RateMessage));

            isApproving = false;
            // Comes from ApprovedAt, so after a failed send IsApproved shows whatever approval was
            // loaded with the session.
            IsApproved = ApprovedAt.HasValue;
            OnPropertyChanged(nameof(IsApproved));
            OnPropertyChanged(nameof(IsApproving));
            OnPropertyChanged(nameof(ApprovedBy));
            OnPropertyChanged(nameof(ApprovedAt));
            OnPropertyChanged(nameof(ApprovedNotes));
            ApproveCommand.RaiseCanExecuteChanged();
            SubmitRateCommand.RaiseCanExecuteChanged();
            ConfirmLunchCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Stores the session's unit ratios as JSON in local app config under pickrateratios- plus
        /// the picking's ratios key, then saves. GenerateRatios reads the same key to spread the
        /// hourly cost on later loads.
        /// </summary>
        private static async Task SaveRatios(IAppConfig localConfig, DailyPickingStatsVM picking)
        {
            var ser = new JsonYummySerializer();
            var ratios = picking.GetRatios();

            var key = $"pickrateratios-{picking.GetRatiosKey()}";
            var value = ser.SerializeToString(ratios);

            localConfig.Set(key, value);
            await localConfig.Save();
        }

        /// <summary>
        /// Submit is available only in approving mode, which ExecuteApprove starts.
        /// </summary>
        private bool CanExecuteSubmit()
        {
            return isApproving;
        }

        /// <summary>
        /// Receives the grid's selected items, which must all be PerfPickerPayUnits. None selected
        /// means all pickers. One selected shows its employee id, e.g. "For picker 123:", and three
        /// selected show "For selected 3:".
        /// </summary>
        private void ExecutePickersSelected(object param)
        {
            var perfs = ((System.Collections.IList)param).Cast<PerfPickerPayUnits>().ToArray();

            if (perfs.Length == 0)
            {
                SelectedLunchersMessage = $"For all pickers:";
                selectedPickers = null;
            }
            else
            {
                if (perfs.Length == 1)
                {
                    SelectedLunchersMessage = $"For picker {perfs[0].Pick.EmployeeId}:";
                }
                else
                {
                    SelectedLunchersMessage = $"For selected {perfs.Length}:";
                }
                selectedPickers = perfs;
            }
            this.OnPropertyChanged(nameof(SelectedLunchersMessage));
        }

        /// <summary>
        /// Turns the lunch text into hours. Blank text, text ending in a dot such as a half-typed
        /// "0.", or text that does not parse in the current culture gives null; "0.5" gives 0.5.
        /// </summary>
        private float? getLunchTimeOverride()
        {
            if (string.IsNullOrWhiteSpace(slunchTimeOverride) ||
                slunchTimeOverride.EndsWith("."))
            {
                return null;
            }
            if (!float.TryParse(LunchTimeOverride, out float lunchTimeOverride))
            {
                return null;
            }

            return lunchTimeOverride;
        }

        /// <summary>
        /// Applies the lunch to the in-memory pickers first through doLunch, then tells the server
        /// which timesheet records to change. With no ids no command is sent, although the local
        /// figures are already updated. The lunch reminder is then recomputed over all pickers.
        /// </summary>
        private async void ExecuteConfirmLunch()
        {
            float? lunchTimeOverride = getLunchTimeOverride();
            if (lunchTimeOverride == null) { return; }

            IsConfirmingLunch = true;
            ConfirmLunchCommand.RaiseCanExecuteChanged();

            doLunch();

            var pickerTimeIds = new List<int>();
            IEnumerable<PerfPickerPayUnits> perfs = (selectedPickers == null) ? PerfResults : selectedPickers;
            foreach (var ppp in perfs)
            {
                // A lunch of 0 targets every timesheet record of each picker; any other value goes
                // only on the picker's longest record.
                if (lunchTimeOverride.Value == 0)
                {
                    pickerTimeIds.AddRange(ppp.Pick.GetTimes().Where(a => a.TimesheetConsolidatedId != null).Select(a => a.TimesheetConsolidatedId.Value));
                }
                else
                {
                    var pt = ppp.Pick.GetTimes().OrderByDescending(a => (a.FinishedAt - a.StartedAt).TotalMinutes).First();
                    if (pt.TimesheetConsolidatedId != null)
                    {
                        pickerTimeIds.Add(pt.TimesheetConsolidatedId.Value);
                    }
                }
            }
            if (pickerTimeIds.Count > 0)
            {
                var cmd = new SetPickerLunchCommand(Guid.NewGuid(),
                    WorkDate,
                    lunchTimeOverride.Value,
                    pickerTimeIds.ToArray());

                SelectedLunchersMessage = "setting lunch...";
                OnPropertyChanged(nameof(SelectedLunchersMessage));

                var rmsg = await messageStream.SendAsync(cmd);

                if (!rmsg.Success)
                {
                    SelectedLunchersMessage = rmsg.Message;
                    OnPropertyChanged(nameof(SelectedLunchersMessage));
                }

                // Keeps any progress or error text visible for two seconds before clearing it.
                await Task.Delay(2000);
                SelectedLunchersMessage = "";
                OnPropertyChanged(nameof(SelectedLunchersMessage));
            }

            IsConfirmingLunch = false;
            OnPropertyChanged(nameof(IsConfirmingLunch));
            ConfirmLunchCommand.RaiseCanExecuteChanged();
            var posPerfs = PerfResults.Count > 0 ? PerfResults : null;
            setLunchReminder(posPerfs);
        }

        /// <summary>
        /// Without a selection, all pickers go through PickAlg. With a selection, a picker gets the
        /// lunch only when its clocked hours exceed it, so a 0.5 lunch skips a picker clocked at
        /// 0.4 hours. Hourly cost, totals and pay shares are then recomputed, while unit rates and
        /// PickCost are left as they were.
        /// </summary>
        private void doLunch()
        {
            float? lunchTimeOverride = getLunchTimeOverride();
            if (lunchTimeOverride == null) { return; }

            if (selectedPickers == null)
            {
                var all = PerfResults.ToArray();
                PickAlg.ApplyLunchToAllPickersExceptForBludgers(all, lunchTimeOverride.Value);
            }
            else
            {
                for (int i = 0; i < selectedPickers.Length; i++)
                {
                    if (selectedPickers[i].HoursClocked > lunchTimeOverride)
                        selectedPickers[i].SetLunch(lunchTimeOverride.Value);
                }
            }
            reCalculateRate();
            var posPerfs = PerfResults.Count > 0 ? PerfResults : null;
            processPerfStats(posPerfs);
            calculatePayStats(posPerfs);
        }

        /// <summary>
        /// Needs no lunch update or approval under way, loaded pickers, a Payroll or SuperUser
        /// role, and lunch text that parses.
        /// </summary>
        private bool CanExecuteConfirmLunch()
        {
            if (IsConfirmingLunch || isApproving) { return false; }
            if (PerfResults == null || PerfResults.Count == 0) { return false; }
            if (!app.FarmUser.IsInRole("Payroll") &&
                !app.YummyUser.IsInRole("SuperUser")) { return false; }
            if (getLunchTimeOverride() == null) { return false; }

            return true;
        }

        public DelegateCommand ExportReportCommand { get; private set; }

        private bool CanExecuteExport()
        {
            return PerfResults != null && PerfResults.Count > 0;
        }

        /// <summary>
        /// Writes a CSV for the chosen report and opens it with the shell's default program. The
        /// file name joins division, report, work date and contractor, with an empty contractor
        /// part for all employers. Picker total reports pass the contractor filter and pay-by list.
        /// History passes the session's weigh-ins and the day's employee, field and contractor
        /// lists. Any other report name, or an exception, leaves file null, so nothing opens.
        /// </summary>
        private async void ExecuteExportReport()
        {
            if (PerfResults == null || PerfResults.Count == 0) { return; }

            var curr = ReportCV.CurrentItem as string;
            var ctr = ContractorCV.CurrentItem as Contractor;

            // Id -1 is contractorAll, so it and no selection both mean no filter.
            var ctrId = ctr != null && ctr.Id != -1 ? (int?)ctr.Id : null;
            var ctrName = ctr == null || ctr.Id == -1 ? "" : ctr.ContractorName;

            var name = $"Picking_{SelectedPicking.DivisionName}_{curr}_{WorkDate:yyyy-MM-dd}_{ctrName}.csv";
            var save = app.OutputFolder;
            var file = default(string);

            // Inner container name when any unit is paid by inner, otherwise null.
            var outerDoesVar = SelectedPicking.UnitStats.Any(a => a.IsPayByInner) ? SelectedPicking.MainInnerName : null;

            Func<string, string> getOuterName = unitName =>
                    SelectedPicking.UnitStats.Where(a => a.UnitName == unitName)
                    .Select(b => b.OuterContainerName).FirstOrDefault();

            Func<string, string> getInnerName = unitName =>
                    SelectedPicking.UnitStats.Where(a => a.UnitName == unitName)
                    .Select(b => b.InnerContainerName).FirstOrDefault();


            // Every pay-by entry goes out, with container names taken from the current session's
            // units. Units not in this session get null names.
            var pbs = paybys.Select(a => (a.PayBy, a.Unit, getOuterName(a.Unit), getInnerName(a.Unit))).ToArray();

            try
            {
                if (curr == "Kgs & Containers")
                {
                    file = await ReportPicking.CsvPickerTotals(PerfResults, curr, ctrId, pbs, name, save);
                }
                else if (curr == "Kgs & Containers & Pay")
                {
                    file = await ReportPicking.CsvPickerTotals(PerfResults, curr, ctrId, pbs, name, save);
                }
                else if (curr == "Kgs")
                {
                    file = await ReportPicking.CsvPickerTotals(PerfResults, curr, ctrId, pbs, name, save);
                }
                else if (curr == "Containers")
                {
                    file = await ReportPicking.CsvPickerTotals(PerfResults, curr, ctrId, pbs, name, save);
                }
                else if (curr == "History")
                {
                    file = await ReportPicking.CSVFullDetails(
                        WeighIns, employees, fields, contractors,
                        MainOuterName, outerDoesVar,
                        name, save);
                }
            }
            catch (Exception ex)
            { }

            if (file != null && File.Exists(file))
            {
                Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
            }
        }

        /// <summary>
        /// Loads a whole day. It ignores any workDate later than midnight today and returns if
        /// another load is running. It resets the screen, clears day and session, and reloads lists
        /// and config. It then fills the day rows, unit totals, picker times, weigh-ins, warnings
        /// and per-picker detail before moving to the first row, which starts LoadPicking. Any
        /// error clears the day and shows its message in RateMessage.
        /// </summary>
        public async Task RunQuery(DateTime workDate)
        {
            if (workDate > DateTime.Today) { return; }
            if (stillLoadingEverything) { return; }

            stillLoadingEverything = true;
            SessionBodyVM = null;
            ScreenMode = ScreenContextMode.GotNothingState;
            BodyMode = SessionBodyMode.RankingState;

            // Drops the time of day, so WorkDate equals the row dates LoadPicking checks and the
            // date parseTime prefixes.
            WorkDate = new DateTime(workDate.Year, workDate.Month, workDate.Day, 0, 0, 0, DateTimeKind.Unspecified);
            OnPropertyChanged(nameof(WorkDate));

            clearDay();
            clearBelow();

            try
            {
                await LoadLists();
                processConfig(config);

                var stats = await pickStatsQuery.GetDateRangeAsync(workDate, workDate, false);

                foreach (var stat in stats)
                {
                    foreach (var u in stat.UnitStats)
                    {
                        // A unit whose pay-by differs from the stored setting takes the stored one
                        // only if it has no rate yet; rated units keep their own pay-by.
                        var pb = DailyPickRate.IsPayBy(u.UnitName, stat.DivisionCode, stat.LocationId.GetValueOrDefault(), paybys);
                        if (pb != u.PayBy)
                        {
                            if (!u.Rate.HasValue)
                            {
                                u.SetPayBy(pb, 2);
                            }
                        }
                    }

                    dailyPickings.Add(stat);
                }
                displayPeriodTotals();
                RaisePropertyChanged(nameof(MainOuterCount));
                RaisePropertyChanged(nameof(DayKgs));
                OnPropertyChanged(nameof(MainOuterName));
                OnPropertyChanged(nameof(MainOuterNamePlural));

                // Started together and awaited as a group, so the three fetches overlap.
                var pickTimesTask = pickingQuery.GetPickerTimesAsync(workDate);
                var weighInsTask = pickingQuery.GetWeighInStatsAsync(workDate);
                var warningsTask = q.GetWarningsAsync(workDate);

                await Task.WhenAll(pickTimesTask, weighInsTask, warningsTask);
                dayPickerTimes = await pickTimesTask;
                dayWeighIns = await weighInsTask;
                var warnings = await warningsTask;

                // Narrows all employees down to those who weighed in on this day.
                int[] pickerIds = dayWeighIns.Select(a => a.EmployeeId).Distinct().ToArray();
                var empSums = await employeeQuery.GetAllAsync();
                employees = empSums.Where(a => Array.Exists(pickerIds, id => id == a.EmployeeId)).ToArray();

                daydata = PerfPickerUnits.FromDetail(
                    dayWeighIns, dayPickerTimes, warnings,
                    fields, cultivars, employees, contractors
                ).ToArray();

                // Lowered before moving to the first row, so DailyPickingsCV_CurrentChanged does
                // not ignore the move. The session load runs inside that handler and is not
                // awaited here.
                stillLoadingEverything = false;
                DailyPickingsCV.MoveCurrentToFirst();
                OnPropertyChanged(nameof(IsMultiple));
            }
            catch (Exception ex)
            {
                clearDay();
                RateMessage = "error: " + ex.Message;
                OnPropertyChanged(nameof(RateMessage));
            }
            // Reset again for the error path, which skips the earlier reset.
            stillLoadingEverything = false;
            ScreenMode = ScreenContextMode.PickSessionState;
        }

        /// <summary>
        /// Builds the session for one day row. It ignores a row from another date and filters
        /// daydata and weigh-ins to the row's division and location. It orders pickers by kilograms
        /// per hour and works out totals, the lunch reminder, costs and pay shares. It lists the
        /// contractors present and subscribes to rate changes last, so rates set while loading do
        /// not trigger setRate.
        /// </summary>
        private async Task LoadPicking(DailyPickingStats stats)
        {
            var picking = DailyPickingStatsVM.ToVM(stats);
            // Skips a row that still belongs to an earlier date.
            if (picking.WorkDate != WorkDate) { return; }

            stillLoadingEverything = true;
            BodyMode = SessionBodyMode.RankingState;

            SelectedPicking = picking;

            SelectedPicking.RecalculateRatios();
            OnPropertyChanged(nameof(SelectedPicking));

            try
            {
                // A row with no location id matches nothing here, because an int never equals a
                // null int?.
                var pickerPerfs = daydata.Where(a => a.Item2 == picking.LocationId && a.Item1 == picking.DivisionCode).Select(a => a.Item3).ToArray();
                var perfs = pickerPerfs.Select(a => new PerfPickerPayUnits(a, MinimumWage, CasualWage, PieceWorkWage)).OrderByDescending(a => a.KgsPerHour).ToArray();
                foreach (var pp in perfs)
                {
                    PerfResults.Add(pp);
                }

                // An empty session is passed on as null, so totals, lunch reminder and pay shares
                // clear rather than divide by a picker count of zero.
                var pppToProcess = PerfResults.Count > 0 ? PerfResults : null;

                WeighIns = dayWeighIns.Where(a => picking.DivisionCode == a.DivisionCode && picking.LocationId == a.LocationId)
                    .OrderBy(a => a.WeighedAt).ToArray();
                PickerTimes = pickerPerfs.SelectMany(a => a.GetTimes());

                DailyPickingStatsVM.DetermineFullPickingFlags(picking, WeighIns);

                processPerfStats(pppToProcess);
                setLunchReminder(pppToProcess);

                IEnumerable<DailyPickRate> dprs = null;
                // Approved rates are read back only for approved rows; otherwise processCosts
                // derives the rates from the hourly cost.
                if (picking.Approved)
                {
                    // okay, now get rates from db, under the key ExecuteSubmit stores them with - this needs to happen after our ratings are determined
                    dprs = await pickingQuery.GetPickRateAsync(picking.WorkDate, picking.DivisionCode ?? "GENERAL", picking.LocationId.GetValueOrDefault(1));
                }

                // get rates
                processCosts(picking, dprs, PerfResults, config);

                calculatePayStats(pppToProcess);

                var sessionContractorIds = PerfResults.Select(a => a.Pick.ContractorId).Distinct();
                var conts = contractors.Where(c => sessionContractorIds.Contains(c.Id));
                // clearBelow emptied currentContractors, so the list becomes all employers
                // followed by each contractor present in the session.
                currentContractors.Add(contractorAll);
                foreach (var c in conts)
                {
                    currentContractors.Add(c);
                }
                ContractorCV.MoveCurrentToFirst();

                isApproving = false;
                OnPropertyChanged(nameof(IsApproving));
                ApproveCommand.RaiseCanExecuteChanged();
                SubmitRateCommand.RaiseCanExecuteChanged();
                ConfirmLunchCommand.RaiseCanExecuteChanged();
                ExportReportCommand.RaiseCanExecuteChanged();
                SelectedLunchersMessage = $"For all pickers:";
                selectedPickers = null;
                this.OnPropertyChanged(nameof(SelectedLunchersMessage));

                // Subscribed last, so rates set during loading do not start setRate. The next row
                // change disposes these handles.
                subscriptions = SelectedPicking.UnitStats.Select(a =>
                {
                    return a.RateChanged
                    .Subscribe(unit_RateChanged);
                }).ToArray();
            }
            catch (Exception ex)
            {
                RateMessage = "error: " + ex.Message;
                OnPropertyChanged(nameof(RateMessage));
            }
            stillLoadingEverything = false;
        }

        public override void OnNavigatedTo()
        {
            base.OnNavigatedTo();
        }

        /// <summary>
        /// The first call fetches contractors, cultivars, config, fields and pay-bys together.
        /// Later calls refresh only config and fields, which depend on WorkDate. Fields are those
        /// of the season containing WorkDate, given the organisation's season start month.
        /// </summary>
        private async Task LoadLists()
        {
            if (contractors == null)
            {
                Task<IEnumerable<Contractor>> tCtr = contractorQuery.GetAllAsync();
                Task<IEnumerable<Cultivar>> tCult = cultivarQuery.GetAllAsync();
                Task<OrgConfig> tConf = configQuery.GetCurrentConfig(WorkDate);
                Task<IEnumerable<Field>> tF = fieldQuery.GetFieldsAsync(YummySeason.FromDate(WorkDate, app.Org.SeasonStartMonth));
                Task<IEnumerable<(int, string, int, string)>> tPaybys = pickingQuery.GetPayBysAsync();
                config = await tConf;
                fields = (await tF).ToArray();
                contractors = (await tCtr).ToArray();
                cultivars = (await tCult).ToArray();
                paybys = (await tPaybys).ToList();
            }
            else
            {
                Task<OrgConfig> tConf = configQuery.GetCurrentConfig(WorkDate);
                Task<IEnumerable<Field>> tF = fieldQuery.GetFieldsAsync(YummySeason.FromDate(WorkDate, app.Org.SeasonStartMonth));
                await Task.WhenAll(tConf, tF);
                config = await tConf;
                fields = (await tF).ToArray();
            }
        }
        /// <summary>
        /// Empties the day layer, sets SelectedPicking to null and raises the day-level figures.
        /// </summary>
        private void clearDay()
        {
            daydata = null;

            dailyPickings.Clear();
            SelectedPicking = null;

            RaisePropertyChanged(nameof(MainOuterCount));
            RaisePropertyChanged(nameof(DayKgs));
            OnPropertyChanged(nameof(IsMultiple));
            this.OnPropertyChanged(nameof(SelectedPicking));
        }

        /// <summary>
        /// Empties the session layer. PerfResults is cleared first so the calls that follow see no
        /// pickers: processCosts with no picking resets the approval data and CostAtHourly, and
        /// PickCost sums to 0.
        /// </summary>
        private void clearBelow()
        {
            PerfResults.Clear();
            processPerfStats(null);
            processCosts(null, new DailyPickRate[0], PerfResults, null);
            calculatePayStats(null);
            setLunchReminder(null);
            ExportReportCommand.RaiseCanExecuteChanged();
            WeighIns = null;
            PickerTimes = null;
            currentContractors.Clear();
            RateMessage = "";
            OnPropertyChanged(nameof(RateMessage));
        }

        /// <summary>
        /// Suggests the config's default lunch when no picker has any lunch recorded and the
        /// average clocked hours exceed the config minimum. Pickers clocked at 8, 9 and 7 hours
        /// average 8, so with a minimum of 5 and no lunches the default is offered; a single
        /// recorded lunch stops it. Callers pass null rather than an empty collection, so count is
        /// at least 1 here.
        /// </summary>
        private void setLunchReminder(ObservableCollection<PerfPickerPayUnits> perfs)
        {
            if (perfs == null)
            {
                CalculatedLunch = null;
                ShouldSetLunch = false;
            }
            else
            {
                var ttHours = perfs.Sum(a => a.HoursClocked);
                var count = perfs.Count();
                var workHours = ttHours / count;

                var lunch = perfs.Sum(a => a.LunchTime);

                var conf = config;

                if (conf != null && lunch == 0 && workHours > conf.MinHoursBeforeAutoLunch)
                {
                    CalculatedLunch = conf.DefaultLunchTime;
                }
                else
                {
                    CalculatedLunch = null;
                }
            }

            ShouldSetLunch = CalculatedLunch != null;
            this.OnPropertyChanged(nameof(CalculatedLunch));
            this.OnPropertyChanged(nameof(ShouldSetLunch));
        }

        /// <summary>
        /// Updates CostAtHourly from the session's total picking hours and the casual pay rate.
        /// Without config or pickers it leaves the value as it is.
        /// </summary>
        private void reCalculateRate()
        {
            if (config == null) { return; }

            if (PerfResults == null || PerfResults.Count == 0) { return; }

            var rate = config;

            var pickingHours = PerfResults.Sum(a => a.Pick.HoursPicking);

            CostAtHourly = DailyPickingPay.CalculateHourlyCost(pickingHours, rate.CasualPayRate);
            this.OnPropertyChanged(nameof(CostAtHourly));
        }

        /// <summary>
        /// Rounds each rate to cents with banker's rounding, so 23.145 becomes 23.14 and 23.155
        /// becomes 23.16. No config gives zero for all three.
        /// </summary>
        private void processConfig(OrgConfig conf)
        {
            if (conf == null)
            {
                MinimumWage = 0M;
                CasualWage = 0M;
                PieceWorkWage = 0M;
            }
            else
            {
                MinimumWage = Math.Round(conf.MinimumPayRate, 2);
                CasualWage = Math.Round(conf.CasualPayRate, 2);
                PieceWorkWage = Math.Round(conf.PieceWorkPayRate, 2);
            }

            this.OnPropertyChanged(nameof(MinimumWage));
            this.OnPropertyChanged(nameof(CasualWage));
            this.OnPropertyChanged(nameof(PieceWorkWage));
        }

        /// <summary>
        /// Flattens every unit of every day row and groups them per unit into WorkUnitTotals.
        /// </summary>
        private void displayPeriodTotals()
        {
            WorkUnitTotals.Clear();
            foreach (var i in WorkSessionUnit.GroupByUnit(
                dailyPickings.SelectMany(s => s.UnitStats.Select(u => u.ToWorkSessionUnit()))
                .ToList()))
            {
                WorkUnitTotals.Add(i);
            }
        }

        /// <summary>
        /// Fills the session totals from the pickers, or nulls them all when given null. Averages
        /// are per picker. Rubbish is a share of total kilograms and is null when nothing was
        /// picked. Start and finish are average times of day with seconds dropped: starts at 7:00
        /// and 7:45 average 442.5 minutes, shown as 7:22.
        /// </summary>
        private void processPerfStats(ObservableCollection<PerfPickerPayUnits> perfs)
        {
            if (perfs == null)
            {
                WorkHours = null;
                TotalKilos = null;
                TotalOuters = null;
                TotalInners = null;
                PickerCount = null;
                AverageClockedHours = null;
                AverageWorkHours = null;
                AverageRubbish = null;
                StartTime = null;
                FinishTime = null;
            }
            else
            {
                // The first picker's date stands for all of them; the averaged times are placed on
                // it.
                var date = perfs.First().WorkDate;

                TotalKilos = perfs.Sum(a => a.PickedWeight);
                TotalOuters = perfs.Sum(a => (decimal)a.OuterCount);
                TotalInners = perfs.Sum(a => (decimal)a.InnerCount);

                var ttWorkHours = perfs.Sum(a => a.HoursPicking);
                WorkHours = ttWorkHours;

                var ttHours = perfs.Sum(a => a.HoursClocked);

                PickerCount = perfs.Count();

                AverageClockedHours = ttHours / PickerCount;
                AverageWorkHours = WorkHours / PickerCount;

                var ttRubbish = perfs.Sum(a => a.RubbishWeight);

                AverageRubbish = TotalKilos == 0 ? null : ttRubbish / TotalKilos;

                var startTime = TimeSpan.FromMinutes(perfs.Select(a => a.Pick.StartTime.TimeOfDay.TotalMinutes).Average());
                var finishTime = TimeSpan.FromMinutes(perfs.Select(a => a.Pick.FinishTime.TimeOfDay.TotalMinutes).Average());

                StartTime = new DateTime(date.Year, date.Month, date.Day, startTime.Hours, startTime.Minutes, 0);
                FinishTime = new DateTime(date.Year, date.Month, date.Day, finishTime.Hours, finishTime.Minutes, 0);
            }

            this.OnPropertyChanged(nameof(PerfResults));
            this.OnPropertyChanged(nameof(PerfResultsCV));

            this.OnPropertyChanged(nameof(TotalKilos));
            this.OnPropertyChanged(nameof(TotalOuters));
            this.OnPropertyChanged(nameof(TotalInners));
            this.OnPropertyChanged(nameof(WorkHours));
            this.OnPropertyChanged(nameof(PickerCount));
            this.OnPropertyChanged(nameof(AverageWorkHours));
            this.OnPropertyChanged(nameof(AverageClockedHours));
            this.OnPropertyChanged(nameof(AverageRubbish));

            this.OnPropertyChanged(nameof(StartTime));
            this.OnPropertyChanged(nameof(FinishTime));
        }

        /// <summary>
        /// Sets the hourly cost, unit rates and approval details for a session. With no pickers, no
        /// picking or no units, it clears the approval data. With no approved rate rows, it spreads
        /// CostAtHourly over the units by locally saved ratios and marks the session unapproved.
        /// With approved rows, it keeps the units' own rates and takes approver, time and notes
        /// from one row. Either way, every picker gets the rates and PickCost becomes their summed
        /// pay.
        /// </summary>
        private void processCosts(DailyPickingStatsVM picking, IEnumerable<DailyPickRate> dprs, ObservableCollection<PerfPickerPayUnits> ppps, OrgConfig conf)
        {
            if (ppps.Count == 0 || picking == null || picking.UnitStats.Length == 0)
            {
                ApprovedBy = null;
                ApprovedAt = null;
                ApprovedNotes = null;
                slunchTimeOverride = "";
                CostAtHourly = null;
            }
            else
            {
                var ttHours = ppps.Sum(a => a.Pick.HoursPicking);

                // With no config the hourly cost is unknown, so it stays empty and the spread
                // rates below come out at zero, as the wages do in processConfig.
                CostAtHourly = conf == null ? null : DailyPickingPay.CalculateHourlyCost(ttHours, conf.CasualPayRate);

                if (dprs == null || dprs.Count() == 0)
                {
                    ApprovedBy = null;
                    ApprovedAt = null;
                    ApprovedNotes = null;
                    slunchTimeOverride = "";

                    // Missing or unreadable saved ratios weigh every unit equally.
                    var ratios = GenerateRatios(localConfig, picking);
                    DailyPickingStatsVM.SetUnitRatesFromTotal(picking, CostAtHourly.GetValueOrDefault(), ratios);
                    var vals = picking.GetRates();
                    foreach (var ppp in ppps)
                    {
                        ppp.SetPayRate(vals);
                    }
                    IsApproved = false;
                }
                else
                {
                    var rateVals = picking.GetRates();

                    // When the rows mix a null unit name with named ones, the first named row
                    // supplies the approval details. A single row, or rows with no null name, use
                    // the first row.
                    var approvalRow =
                        dprs.Any(a => a.UnitName == null) && dprs.Count() > 1 ?
                        dprs.Where(a => a.UnitName != null).First() : dprs.First();
                    ApprovedBy = approvalRow.ApprovedBy;
                    ApprovedAt = approvalRow.ApprovedAt;
                    ApprovedNotes = approvalRow.Notes;
                    // The lunch text is cleared in every branch, so each session starts with an
                    // empty override.
                    slunchTimeOverride = "";
                    foreach (var ppp in ppps)
                    {
                        ppp.SetPayRate(rateVals);
                    }
                    IsApproved = true;
                }
            }

            PickCost = ppps.Sum(a => a.Pay);
            this.OnPropertyChanged(nameof(PickCost));
            this.OnPropertyChanged(nameof(CostAtHourly));

            this.OnPropertyChanged(nameof(ApprovedBy));
            this.OnPropertyChanged(nameof(ApprovedAt));
            this.OnPropertyChanged(nameof(ApprovedNotes));
            this.OnPropertyChanged(nameof(LunchTimeOverride));
            this.OnPropertyChanged(nameof(IsApproved));
            this.OnPropertyChanged(nameof(IsApproving));

            ApproveCommand.RaiseCanExecuteChanged();
            SubmitRateCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Reads the saved ratios for this picking's key. No saved value, or JSON that fails to
        /// deserialise, gives each unit a ratio of 1.
        /// </summary>
        private static (string pun, decimal val)[] GenerateRatios(IAppConfig localConfig, DailyPickingStatsVM picking)
        {
            var ser = new JsonYummySerializer();
            var value = localConfig.Get($"pickrateratios-{picking.GetRatiosKey()}");

            if (value == null)
            {
                return picking.UnitStats.Select(a => (a.UnitName, 1M)).ToArray();
            }
            try
            {
                var ratios = ser.Deserialize<(string, decimal)[]>(value);
                return ratios;
            }
            catch (Exception ex)
            {
                return picking.UnitStats.Select(a => (a.UnitName, 1M)).ToArray();
            }
        }

        /// <summary>
        /// Works out what share of pickers earned at least PieceWorkWage per hour, then at least
        /// CasualWage per hour, and what share of kilograms those pickers picked. Ten pickers, four
        /// of whom reach PieceWorkWage with 300 of 1000 kg, give 0.4 and 0.3. Null clears all four
        /// figures and hides the panel.
        /// </summary>
        private void calculatePayStats(ObservableCollection<PerfPickerPayUnits> perfs)
        {
            if (perfs == null)
            {
                PickersAboveAverage = null;
                AboveAveragePicked = null;
                PickersAboveCasual = null;
                AboveCasualPicked = null;
            }
            else
            {
                var count = perfs.Count;
                var totalPicked = perfs.Sum(a => a.Pick.PickedWeight);

                // kgs
                PickersAboveAverage = (float)perfs.Count(a => a.PayPerHour >= PieceWorkWage) / count;
                AboveAveragePicked = (float)(perfs.Where(a => a.PayPerHour >= PieceWorkWage).Sum(a => a.Pick.PickedWeight) / totalPicked);

                // hours worked
                PickersAboveCasual = (float)perfs.Count(a => a.PayPerHour >= CasualWage) / count;
                AboveCasualPicked = (float)(perfs.Where(a => a.PayPerHour >= CasualWage).Sum(a => a.Pick.PickedWeight) / totalPicked);
            }

            this.OnPropertyChanged(nameof(ShowPayStats));

            this.OnPropertyChanged(nameof(PickersAboveAverage));
            this.OnPropertyChanged(nameof(AboveAveragePicked));
            this.OnPropertyChanged(nameof(PickersAboveCasual));
            this.OnPropertyChanged(nameof(AboveCasualPicked));
        }
    }
}
