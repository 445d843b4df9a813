/*
 * Drives a pay-run screen. RunQuery builds one PayrunWithPendingVM per week for roughly the last
 * thirteen months, newest first, and exposes them through the Summaries view. Changing the current
 * summary runs Summaries_CurrentChanged, which loads that week's pending pays, location filter,
 * payment date and piece rates; the location picker then narrows the pending rows shown. Generate
 * sends a payroll command for the whole week or for the selected rows, and its id is polled
 * through commandQuery every three seconds until it reports done, after which the list reloads.
 * processingCommand and isGenerating together gate Generate, while loadCount and selectionVersion
 * let a newer load or selection abandon older async work.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Data;
using Yummy.App;
using GalviVan.Central;
using GalviVan.UI;
using Yummy.Contractors;
using Yummy.List;
using Yummy.Payroll;
using Yummy.Payroll.Sessions;
using Yummy.Performance;
using Yummy.Types;
using Yummy.WpfShell.Common;

namespace ZensaRix.Payroll
{
    public class PayrollOverViewModel : NavigationViewModelBase
    {
        private readonly FarmAppSettings farmApp;
        private readonly IMessageStream messageStream;
        private readonly IPayrunQuery payrunQuery;
        private readonly IContractorQuery contractorQuery;
        private readonly CommandWebQuery commandQuery;
        private readonly ISessionQuery sessionQuery;
        private readonly ILocationQuery locationQuery;

        private ObservableCollection<PayrunWithPendingVM> summaries;
        private PayrunWithPendingVM? summary;
        private bool payWeekNotEndedLock;
        /// <summary>
        /// Local copy behind PaysPending; holds either every pending row of the current summary or
        /// only those matching the chosen locations.
        /// </summary>
        private ObservableCollection<EmployeePayPendingLocation> paysPending;
        /// <summary>
        /// Rows picked in the grid; null means Generate covers the whole week.
        /// </summary>
        private EmployeePayPendingLocation[] selectedEpps;
        private string selectedEppsMessage;
        /// <summary>
        /// Filled by RunQuery and read on each selection to turn pending location ids into Location
        /// objects.
        /// </summary>
        public List<Location> allLocations;

        /// <summary>
        /// Id of the command being polled. Starting at Guid.Empty makes HasValue true, so Generate
        /// stays disabled until a status check sets it to null.
        /// </summary>
        private Guid? processingCommand = Guid.Empty;
        /// <summary>
        /// Incremented by every RunQuery; each run compares it with its own copy so a newer run
        /// stops the older one's remaining loads, and zero means nothing has loaded yet.
        /// </summary>
        private int loadCount;
        private bool isLoading;

        public ObservableCollection<Location> ActiveLocations { get; private set; } = 
            new ObservableCollection<Location>();
        public ObservableCollection<PieceRate> PieceRates { get; private set; } = new ObservableCollection<PieceRate>();

        private bool isGenerating;
        private string generationMessage;
        /// <summary>
        /// Current polling loop, checked so a page load does not start a second one.
        /// </summary>
        private Task? activeCheckingTask;

        /// <summary>
        /// Sets only the title and an empty Summaries view; commands, LocationVM and services stay
        /// null, so the injecting constructor is the one that yields a working instance.
        /// </summary>
        public PayrollOverViewModel()
        {
            Title = "Pay Run";
            summaries = new ObservableCollection<PayrunWithPendingVM>();
            Summaries = new ListCollectionView(summaries);
        }

        public PayrollOverViewModel(
            FarmAppSettings farmApp,
            IMessageStream messageStream,
            IPayrunQuery q,
            IContractorQuery contractorQuery,
            CommandWebQuery commandQuery,
            ISessionQuery sessionQuery,
            ILocationQuery locationQuery)
        {
            this.farmApp = farmApp;
            this.messageStream = messageStream;
            this.payrunQuery = q;
            this.contractorQuery = contractorQuery;
            this.commandQuery = commandQuery;

            this.sessionQuery = sessionQuery;

            this.locationQuery = locationQuery;

            Title = "Pay Run";

            UnlockPayrunCommand = new DelegateCommand(ExecuteUnlockPayrun, CanExecuteUnlockPayrun);

            GenerateCommand = new DelegateCommand(ExecuteGenerate, CanExecuteGenerate);

            ReloadCommand = new DelegateCommand(ExecuteReload, CanReload);

            EppsSelectedCommand = new DelegateCommand<object>(ExecuteEppsSelected);

            summaries = new ObservableCollection<PayrunWithPendingVM>();
            Summaries = new ListCollectionView(summaries);
            // Selecting a week is what loads its details, so this handler is the entry point for
            // all per-week work.
            Summaries.CurrentChanged += Summaries_CurrentChanged;

            paysPending = new ObservableCollection<EmployeePayPendingLocation>();
            PaysPending = new ListCollectionView(paysPending);

            selectedEpps = null;

            LocationVM = new FancyLocationVM(farmApp.Org);
            // LocationVM receives its locations later in RunQuery; each change of its selection
            // re-filters the pending rows.
            LocationVM.CurrentChanged.Subscribe(LocationVM_CurrentChanged);
        }

        /// <summary>
        /// Token for Summaries_CurrentChanged: each call takes a new value and, after its await,
        /// gives up if a later selection has taken a newer one.
        /// </summary>
        private int selectionVersion;

        private async void Summaries_CurrentChanged(object? sender, EventArgs e)
        {
            int version = ++selectionVersion;
            Summary = this.Summaries.CurrentItem as PayrunWithPendingVM;
            GenerateCommand.RaiseCanExecuteChanged();
            UnlockPayrunCommand.RaiseCanExecuteChanged();

            // Cleared before the null check so that deselecting empties the grid.
            paysPending.Clear();
            if (Summary is null)
                return;

            ActiveLocations.Clear();

            // True while the next week's Date still lies after now; ExecuteUnlockPayrun clears it
            // on request.
            this.PayWeekNotEndedLock = this.Payrun!.PayrollWeek.GetNextWeek().Date > DateTime.Now;
            PaysPending.MoveCurrentTo(null);

            // Shares the summary's own collection, so rates added later by LoadSessions appear
            // here without reassigning.
            this.PieceRates = this.Summary.PieceRates;
            this.OnPropertyChanged(nameof(PieceRates));
            this.OnPropertyChanged(nameof(HasMissingPieceRates));
            // Existing payslips keep their stored date; with none, a week that ended more than 14
            // days ago also keeps it, otherwise today plus two days is proposed. Example: no
            // payslips and the week ended 3 days ago gives today + 2; ended 20 days ago keeps the
            // stored date.
            this.PaymentDate = Summary.Payrun!.PayslipCount > 0 ? Summary.Payrun!.PaymentDate : 
                (Summary.Payrun!.PayrollWeek.EndDate < DateTime.Today.AddDays(-14) ? 
                    Summary.Payrun!.PaymentDate : 
                    DateTime.Today.AddDays(2));
            //already a DateTime type so can just spec kind directly
            this.PaymentDate = DateTime.SpecifyKind(PaymentDate, DateTimeKind.Unspecified);
            RaisePropertyChanged(nameof(this.PaymentDate));
            // If RunQuery is already loading this summary, LoadPending hands back that same task,
            // so this waits without a second query.
            await Summary.LoadPending();
            // Another week was selected during the await; continuing would mix this week's rows
            // into the newer selection.
            if (version != selectionVersion)
                return;
            foreach (EmployeePayPendingLocation epl in Summary.PaysPending)
            {
                paysPending.Add(epl);
            }

            // Distinct ids across all pending rows, e.g. rows at [3,5] and [5,7] give [3,5,7].
            List<int> locIds = Summary.PaysPending.SelectMany(a => a.LocationIds).Distinct().ToList();

            IEnumerable<Location> q = allLocations.Where(l => locIds.Contains(l.Id));
            // add ALL as the first option
            ActiveLocations.Add(new Location(-1, "ALL", null, null, null, null, null, false));
            foreach (var a in q)
                ActiveLocations.Add(a);

            // Tells the location picker which locations have pending pays this week.
            if (allLocations != null)
                LocationVM.SetActive(locIds.ToArray());

            // Piece rates are rebuilt on each selection unless a session load is already running
            // for this summary.
            if (Summary.CanLoadSessions)
                await Summary.LoadSessions();

            // Raised again because PieceRates has just been filled.
            this.OnPropertyChanged(nameof(HasMissingPieceRates));
        }

        private void LocationVM_CurrentChanged(int[]? locIds)
        {
            paysPending.Clear();
            if (Summary is null)
                return;

            // An empty id array keeps every row; otherwise a row stays when any of its locations
            // is chosen. Example: ids [5] keeps a row at [3,5] and drops one at [7].
            var q = Summary.PaysPending.Where(a => a.LocationIds.Any(l => locIds.Contains(l)) || locIds.Length == 0);

            foreach(var epl in q)
            {
                paysPending.Add(epl);
            }

            // The rebuilt grid has no selection, so the pick resets to the whole week.
            SelectedEppsMessage = $"Pay all";
            selectedEpps = null;
        }

        public ListCollectionView Summaries { get; private set; }

        public PayrunWithPendingVM? Summary
        {
            get { return summary; }
            set
            {
                // Payrun and Pending are read through summary, so both are raised along with it.
                summary = value;
                this.OnPropertyChanged(nameof(Summary));
                this.OnPropertyChanged(nameof(Payrun));
                this.OnPropertyChanged(nameof(Pending));
            }
        }

        public PayrunSummary? Payrun => summary?.Payrun;
        public PayrunSummary? Pending => summary?.Pending;

        public bool PayWeekNotEndedLock
        {
            get { return this.payWeekNotEndedLock; }
            set
            {
                this.payWeekNotEndedLock = value;
                this.OnPropertyChanged(nameof(PayWeekNotEndedLock));
            }
        }

        public string GenerationMessage
        {
            get { return this.generationMessage; }
            set
            {
                this.generationMessage = value;
                this.OnPropertyChanged(nameof(GenerationMessage));
                this.OnPropertyChanged(nameof(HasGenerationMessage));
            }
        }


        public bool HasGenerationMessage => !string.IsNullOrEmpty(generationMessage);

        public bool IsGenerating
        {
            get { return this.isGenerating; }
            set
            {
                this.isGenerating = value;
                this.OnPropertyChanged(nameof(IsGenerating));
                // CanExecuteGenerate reads isGenerating, so the button state is refreshed on every
                // change.
                GenerateCommand.RaiseCanExecuteChanged();
            }
        }

        public ListCollectionView PaysPending { get; private set; }

        public string SelectedEppsMessage
        {
            get { return selectedEppsMessage; }            
            set
            {
                selectedEppsMessage = value;
                this.OnPropertyChanged(nameof(SelectedEppsMessage));                            
                this.OnPropertyChanged(nameof(HasSelectedMessage));
            }
        }

        public bool HasMissingPieceRates
        {
            // True when any rate lacks a value; it reads the shared collection, so its change is
            // raised by hand once PieceRates is filled.
            get { return this.PieceRates.Any(p => !p.Rate.HasValue); }
        }

        public bool HasSelectedMessage => !string.IsNullOrEmpty(selectedEppsMessage);

        public FancyLocationVM LocationVM { get; private set; }
        public DateTime PaymentDate { get; set; }

        public DelegateCommand UnlockPayrunCommand { get; private set; }

        public DelegateCommand GenerateCommand { get; private set; }

        public DelegateCommand ReloadCommand { get; private set; }

        public DelegateCommand<object> EppsSelectedCommand { get; private set; }

        private async void ExecuteUnlockPayrun()
        {
            // Only clears the week-not-ended lock; nothing else about the pay run changes.
            this.PayWeekNotEndedLock = false;
        }

        private bool CanExecuteUnlockPayrun()
        {
            return Summary is not null;
        }

        private async void ExecuteGenerate()
        {
            //persist this time on the date, ie just set the kind unspecified anyway
            DateTime now = DateTime.SpecifyKind(PaymentDate, DateTimeKind.Unspecified);
            // Nothing is sent while a command id is being tracked.
            if (Summary is null || processingCommand.HasValue)
                return;
            // Captured before the awaits so rows removed on success come from the week that was
            // generated, even if the selection changes meanwhile.
            PayrunWithPendingVM currentSummary = this.Summary;
            this.GenerationMessage = "Beginning operation...";
            // Keeps Generate disabled while the command is being sent.
            this.IsGenerating = true;

            ResultMessage res;
            IYummyQueuedCommand cmd;
            // Selected rows send only their employee ids for that week; otherwise the whole week's
            // payroll is processed with PaymentDate as the pay date.
            if (selectedEpps != null && selectedEpps.Length > 0)
            {
                var ids = selectedEpps.Select(a => a.EmployeeId).ToArray();
                var cmdData = new ProcessSomePayslipsCommand(Guid.NewGuid(), Summary.Payrun!.PayrollWeek.Date, ids, now);
                res = await messageStream.SendAsync(cmdData);
                cmd = cmdData;
            }
            else
            {
                var cmdData = new ProcessPayrollCommand(Guid.NewGuid(), Summary.Payrun!.PayrollWeek.Date, now);
                res = await messageStream.SendAsync(cmdData);
                cmd = cmdData;
            }
            if (res.Success)
            {
                // Tracking the id keeps Generate disabled and lets the polling loop ask for this
                // command's status.
                this.processingCommand = cmd.Id;
                this.GenerationMessage = "Beginning operation...";
                this.IsGenerating = true;
                this.activeCheckingTask = this.keepCheckingCurrentCommandUntilItsDone();
                // Selected rows are dropped from that summary's pending list instead of reloading
                // it.
                if(selectedEpps is not null)
                {
                    var go = selectedEpps;
                    // no point in reloading the whole XXX pending
                    this.PaysPending.MoveCurrentTo(null); // move off so it can be rebuilt
                    currentSummary.GetRidOfThese(go);
                }
            }
            else
            {
                // Shows a generic notice, then the returned message, two seconds each, before
                // clearing and re-enabling Generate; processingCommand is never set on this path.
                GenerationMessage = "Something went wrong...";
                await Task.Delay(2000);
                GenerationMessage = res.Message;
                await Task.Delay(2000);
                GenerationMessage = null;
                IsGenerating = false;
            }
        }

        private bool CanExecuteGenerate()
        {
            // All three must hold: a week selected, no command tracked and no generation under
            // way.
            return Summary is not null && !processingCommand.HasValue && isGenerating == false;
        }

        private async void ExecuteReload()
        {
            await RunQuery();
        }

        private bool CanReload()
        {
            return !isLoading;
        }

        private void ExecuteEppsSelected(object param)
        {
            EmployeePayPendingLocation[] epls = null;
            // The parameter is expected to be a list of grid rows such as a multi-select
            // SelectedItems; anything else counts as no selection.
            if (param is System.Collections.IList il)
                epls = il.Cast<EmployeePayPendingLocation>().ToArray();
            if(epls is null || epls.Length == 0)
            {
                SelectedEppsMessage = $"Pay all";
                selectedEpps = null;
                return;
            }
            // Example: three rows chosen gives "Pay 3 selected".
            SelectedEppsMessage = $"Pay {epls.Length} selected";
            selectedEpps = epls;            
        }

        public async Task RunQuery()
        {
            loadCount++;            
            isLoading = true;
            ReloadCommand.RaiseCanExecuteChanged();

            // Compared after each await below to detect a newer RunQuery.
            int currentLoadCount = loadCount;

            // The window starts at the week of the date 13 months ago and ends at the week of
            // today.
            YummyWeek firstWeekWindow = YummyWeek.FromDate(DateTime.Now.AddMonths(-13));
            YummyWeek latestWeekWindow = YummyWeek.FromDate(DateTime.Today);
            latestWeekWindow.GetLastWeek();
            // Newest first, so position 0 is the latest week in the window.
            var weeks = firstWeekWindow.EachWeekUpTo(latestWeekWindow).OrderByDescending(a => a.Date);

            summaries.Clear();
            // Started before the summaries query so both requests run at once.
            var tLoc = locationQuery.GetAllAsync();

            IEnumerable<PayrunSummary> summs = await payrunQuery.GetPayrunSummariesAsync(firstWeekWindow, latestWeekWindow, false);
            allLocations = (await tLoc).ToList();
            LocationVM.LoadAll(allLocations);
            foreach (var week in weeks)
            {
                // Weeks with no stored summary get a placeholder with the default pay date and
                // zero counts, so every week in the window is listed.
                PayrunSummary? summa = summs.FirstOrDefault(a => a.PayrollWeek == week);
                if (summa is null)
                    summa = new PayrunSummary(PayrunSummary.GetDefaultPayDate(week), week, 0, 0, 0);
                summaries.Add(new PayrunWithPendingVM(summa, payrunQuery, sessionQuery));
            }
            this.isLoading = false;
            // Looks for a payroll command already in progress and starts polling it if found.
            afterPageLoadsSeeWhatsGoingOn();
            ReloadCommand.RaiseCanExecuteChanged();
            // Moving to the second-newest week runs Summaries_CurrentChanged, which starts that
            // week's pending load.
            if (summaries.Count > 1) // so there is a selected item
                Summaries.MoveCurrentToPosition(1); // desired, should be the current NWE?

            if (loadCount != currentLoadCount) return; // stop making queries every time when switching fast

            // Preloads pending pays for positions 1, 0 and 2 in that order, re-checking loadCount
            // between each; the call on position 1 joins the load the selection already started.
            if (summaries.Count > 2)
                await summaries[1].LoadPending();
            if (loadCount != currentLoadCount) return;
            if (summaries.Count > 1)
                await summaries[0].LoadPending(); // just do first 2 visible

            for (int i = 2; i < summaries.Count; i++)
            {
                // Caps the loop at index 2, so at most three weeks preload.
                if (i >= 3) break;
                
                if (loadCount != currentLoadCount)
                    break;
                await summaries[i].LoadPending();
            }
        }

        /// <summary>
        /// Reads the tracked command's status, treating Item1 as completed and Item3 as the status
        /// text. Returns true while still running; on completion, or when no status comes back, it
        /// clears processingCommand so Generate can run again.
        /// </summary>
        private async Task<bool> checkCurrentCommand()
        {
            var q = await commandQuery.GetCommandStatusAsync((Guid)this.processingCommand!);

            if (q != null)
            {
                string message = string.IsNullOrEmpty(q.Value.Item3) ? "Command queued..." : q.Value.Item3;
                this.IsGenerating = !q.Value.Item1;
                this.GenerationMessage = message;
                if(!isGenerating)
                    processingCommand = null;
                return isGenerating;
            }
            else
            {
                processingCommand = null;
                return false;
            }

            
        }

        private async Task keepCheckingCurrentCommandUntilItsDone()
        {
            bool isWorking = true;
            while (isWorking)
            {
                // Waits before each check, so the first status request comes three seconds after
                // the loop starts.
                await Task.Delay(3_000);
                isWorking = await checkCurrentCommand();
            }
            this.IsGenerating = false;
            // Reloads so the list reflects the finished command.
            RunQuery();
        // give it some time before removing the completed text
            _ = Task.Run(async () =>
            {
                await Task.Delay(10_000);
                this.GenerationMessage = "";
            });
        }

        /// <summary>
        /// Looks only at queued ProcessPayrollCommand entries and adopts the first as the tracked
        /// command; with none it clears tracking and the message. Returns whether one was found.
        /// </summary>
        private async Task<bool> checkIfThereIsAPayrollCommandRunning()
        {
            var q = await commandQuery.PeekProcessingAsync(typeof(Yummy.Payroll.ProcessPayrollCommand));
            var mostRecentProcess = q.FirstOrDefault();
            if(mostRecentProcess is not null)
            {
                this.processingCommand = mostRecentProcess.MessageGuid;// key check is saved to our instance
                this.IsGenerating = true;
                this.GenerationMessage = mostRecentProcess.StatusMessage;
            }
            else
            {
                processingCommand = null;
                this.IsGenerating = false;
                this.GenerationMessage = "";
            }
            return isGenerating;
        }

        /// <summary>
        /// Returns early when an earlier polling task exists whose Status is anything other than
        /// Running; otherwise asks whether a payroll command is in progress and, if so, starts a
        /// polling loop for it.
        /// </summary>
        private async Task afterPageLoadsSeeWhatsGoingOn()
        {
            if(this.activeCheckingTask is not null)
            {
                if (this.activeCheckingTask.Status != TaskStatus.Running)
                    return;
            }
            if(await checkIfThereIsAPayrollCommandRunning())
            {
                activeCheckingTask = keepCheckingCurrentCommandUntilItsDone();
            }
        }

        private void raise()
        {
            this.OnPropertyChanged(nameof(IsGenerating));
            GenerateCommand.RaiseCanExecuteChanged();
        }

        public override async void OnNavigatedTo()
        {
            // Loads only on the first visit; later visits keep the list and rely on Reload.
            if (this.loadCount == 0)
                await RunQuery();
        }
    }
}
