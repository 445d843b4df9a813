/*
 * Drives a performance page: loading a date fills the day's work sessions, picking a session loads
 * its worker performance and rates, and the results are handed to child view models for header
 * stats, rankings, rate approval or unit totals, and action panels. Static factories build the
 * page for each kind of work by choosing which child view models, action lists and report
 * generator task go in. RunQuery awaits the report generator and then loads sessions; the
 * per-session load is started by the selector's SessionSelected stream, not by the date load
 * itself. The employer filter and the ranking's worker selection only re-slice or pass on the
 * workers already loaded, without querying again.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows.Data;
using Yummy.App;
using Yummy.Central;
using GalviVan;
using GalviVan.UI;
using Yummy.Contractors;
using Yummy.List;
using Yummy.Payroll;
using Yummy.Performance;
using Yummy.Types;
using Yummy.Work;
using ZensaRix.Performance.PerfPage;

namespace ZensaRix.Performance
{
    public class PerfPageViewModel : NavigationViewModelBase, IPerfPage, ILoadByDate
    {
        readonly IMessageStream messageStream;
        readonly FarmAppSettings app;
        readonly IAppConfig localConfig;
        readonly IOrgConfigQuery configQuery;
        readonly ISessionQuery sessionQuery;
        readonly IAppSettingsQuery settingsQuery;
        readonly IActivityQuery activityQuery;
        readonly IContractorQuery contractorQuery;
        /// <summary>
        /// Report generator task, created by the factory. LoadReports and ExecuteExport both await
        /// this same task, so they get the same reporter instance.
        /// </summary>
        readonly Task<IPerfReporter> reporterFactory;
        /* disposables */
        IDisposable[] subscriptions;
        /// <summary>
        /// Report names backing ReportNamesCV, filled once in LoadReports.
        /// </summary>
        ObservableCollection<string> reportNames;
        /// <summary>
        /// Org config for WorkDate, fetched by LoadLists on every date load; null until then, and
        /// displayPerfData then falls back to a zero rate.
        /// </summary>
        OrgConfig config;
        /* Main lists (field lists for speed) */
        List<TimesheetActivity> allActivities;
        /// <summary>
        /// Every contractor, from LoadLists; rebuildFilterLists keeps only those that appear in the
        /// day's sessions.
        /// </summary>
        List<Contractor> allContractors;
        Contractor selectedContractor;
        /// <summary>
        /// Sentinel entry with Id -1, always placed first in ContractorsList; displayPerfData
        /// treats Id -1 or no selection as no filter.
        /// </summary>
        Contractor contractorALL = Contractor.CreateEmpty(-1, "All employers");
        /// <summary>
        /// Every worker loaded for the selected session, fastest first; PerfWorkers is the
        /// employer-filtered copy that the child view models see.
        /// </summary>
        List<PerfWorkerPay> allPerfWorkers;

        public ObservableCollection<Contractor> ContractorsList { get; private set; } = new ObservableCollection<Contractor>();
        public ObservableCollection<WorkSessionUnit> WorkUnitTotals { get; private set; } = new();
        ISessionAction selectedFunction;

        IEnumerable<IPerfEvent> perfEvents;
        IEnumerable<WorkerTime> workerTimes;
        string message;
        /// <summary>
        /// Starts as GotNothing, but the full constructor switches it to Ready.
        /// </summary>
        ScreenStates screenMode = ScreenStates.GotNothing;
        SessionBodyMode bodyMode;

        // constructors
        public PerfPageViewModel()
        {
            // With this constructor the queries, child view models and commands stay null, so only
            // WorkDate and Sessions are usable.
            WorkDate = DateTime.Today;
            Sessions = new ObservableCollection<WorkSessionVM>();
        }

        /// <summary>
        /// Generic page: stats header, rate approval, general ranking and no full session actions.
        /// The mini actions are snap-off and worker records, with no record editor.
        /// </summary>
        public static PerfPageViewModel CreateGeneric(
            string title,
            IMessageStream messageStream,
            FarmAppSettings app,
            IAppSettingsQuery settingsQuery,
            IOrgConfigQuery configQuery,
            ISessionQuery sessionQuery,
            IActivityQuery activityQuery,
            ILocationQuery locationQuery,
            IWorkQuery workQuery,
            IContractorQuery contractorQuery)
        {
            return new PerfPageViewModel(title, messageStream, app, settingsQuery, configQuery, sessionQuery, activityQuery, contractorQuery,
                new PerfSessionsViewModel(messageStream, app),
                new HeaderStatsViewModel(title),
                new UnitRatesApprovalViewModel(messageStream, app),
                new RankingViewModel(),
                new ISessionAction[] { },  // session actions
                new ISessionAction[] { new WorkerSnapOffVM(messageStream, activityQuery, locationQuery, workQuery,settingsQuery), new WorkerPerfRecordsVM(messageStream, activityQuery, locationQuery, null) },
                PerfReporter.Create(app.OutputFolder, app.Logger));
        }

        /// <summary>
        /// Pick page: a pick header that looks up blocks, cultivars, growers, employees and
        /// contractors, plus a pick ranking. Manual entry, history and piece-rate calculation are
        /// the full actions, and the records mini action gets a pick record editor. Reports come
        /// from the pick reporter.
        /// </summary>
        public static PerfPageViewModel CreatePickPage(
            string title,
            IMessageStream messageStream,
            FarmAppSettings app,
            IAppSettingsQuery settingsQuery,
            IOrgConfigQuery configQuery,
            ISessionQuery sessionQuery,
            IActivityQuery activityQuery,
            GalviVan.Agronomy.BlockLocalQuery blockQuery,
            IDivisionQuery divisionQuery,
            ILocationQuery locationQuery,
            ICultivarQuery cultivarQuery,
            GalviVan.Lists.TrayDefinitionLocalQuery trayDefinitionQuery,
            IWorkQuery workQuery,
            IContractorQuery contractorQuery,
            GalviVan.Picking.PickRecordWebQuery pickRecordQuery,
            IPunnetTypeQuery punnetTypeQuery,
            Yummy.Employees.IEmployeeClient employeeQuery,
            IRunnerGrowerQuery growerQuery)
        {
            return new PerfPageViewModel(title, messageStream, app, settingsQuery, configQuery, sessionQuery, activityQuery, contractorQuery,
                new PerfSessionsViewModel(messageStream, app),
                new PickHeaderVM(title, blockQuery, cultivarQuery,growerQuery, app, employeeQuery, contractorQuery),
                new UnitRatesApprovalViewModel(messageStream, app),
                new PickRankViewModel(),
                new ISessionAction[]
                {
                    new ZensaRix.Performance.Pick.ManualEntryVM(messageStream, blockQuery, divisionQuery, locationQuery,cultivarQuery,trayDefinitionQuery,punnetTypeQuery,
                    employeeQuery, app) ,
                    new ZensaRix.Performance.Pick.HistoryActionVM(messageStream, contractorQuery, blockQuery, trayDefinitionQuery,cultivarQuery, app),
                    new PieceRateCalcViewModel()
                },
                new ISessionAction[]
                {
                    new WorkerSnapOffVM(messageStream, activityQuery, locationQuery, workQuery,settingsQuery),
                    new WorkerPerfRecordsVM(messageStream, activityQuery, locationQuery, new PickRecordEditVM(pickRecordQuery, messageStream,trayDefinitionQuery))
                },
                PickPerfReporter.Create(app.OutputFolder, app.Logger,cultivarQuery,blockQuery));
        }

        /// <summary>
        /// Pickabilly page: a basic header, and a unit totals presenter in the rate slot. The
        /// constructor subscribes to RateChanged only when that object is an IPerfRateApprover.
        /// There is no snap-off mini action and no piece-rate calculation, and the reporter comes
        /// from CreateNoPay.
        /// </summary>
        public static PerfPageViewModel CreatePickabillyPage(
            string title,
            IMessageStream messageStream,
            FarmAppSettings app,
            IAppSettingsQuery settingsQuery,
            IOrgConfigQuery configQuery,
            ISessionQuery sessionQuery,
            IActivityQuery activityQuery,
            GalviVan.Agronomy.BlockLocalQuery blockQuery,
            IDivisionQuery divisionQuery,
            ILocationQuery locationQuery,
            ICultivarQuery cultivarQuery,
            GalviVan.Lists.TrayDefinitionLocalQuery trayDefinitionQuery,
            IWorkQuery workQuery,
            IContractorQuery contractorQuery,
            GalviVan.Picking.PickRecordWebQuery pickRecordQuery,
            IPunnetTypeQuery punnetTypeQuery,
            Yummy.Employees.IEmployeeClient employeeQuery)
        {
            return new PerfPageViewModel(title, messageStream, app, settingsQuery, configQuery, sessionQuery, activityQuery, contractorQuery,
                new PerfSessionsViewModel(messageStream, app),
                new HeaderBasicViewModel(title),
                new UnitTotalsDisplayViewModel(messageStream, app),
                new PickabillyRankViewModel(),
                new ISessionAction[]
                    {
                        new ZensaRix.Performance.Pick.ManualEntryVM(messageStream, blockQuery, divisionQuery, locationQuery,cultivarQuery,trayDefinitionQuery,punnetTypeQuery,
                        employeeQuery, app),
                        new ZensaRix.Performance.Pick.HistoryActionVM(messageStream, contractorQuery, blockQuery, trayDefinitionQuery,cultivarQuery, app)
                    },
                new ISessionAction[] //MINI actions
                       {
                            new WorkerPerfRecordsVM(messageStream, activityQuery, locationQuery, new PickRecordEditVM(pickRecordQuery, messageStream,trayDefinitionQuery))
                       },
                PickPerfReporter.CreateNoPay(app.OutputFolder, app.Logger, cultivarQuery, blockQuery));
        }


        /// <summary>
        /// Punnet packing page: daily punnet functions and piece-rate calculation as full actions,
        /// a pack ranking and the punnet-specific reporter.
        /// </summary>
        public static PerfPageViewModel CreatePackPunnetPage(
            string title,
            IMessageStream messageStream,
            FarmAppSettings app,
            IAppSettingsQuery settingsQuery,
            IOrgConfigQuery configQuery,
            ISessionQuery sessionQuery,
            IActivityQuery activityQuery,
            ILocationQuery locationQuery,
            IWorkQuery workQuery,
            IContractorQuery contractorQuery,
            Yummy.Packing.PunnetIssue.IPunnetIssueQuery punnetIssueQuery,
            IPunnetTypeQuery punnetTypeQuery)
        {
            return new PerfPageViewModel(title, messageStream, app, settingsQuery, configQuery, sessionQuery, activityQuery, contractorQuery,
                new PerfSessionsViewModel(messageStream, app),
                new HeaderStatsViewModel(title),
                new UnitRatesApprovalViewModel(messageStream, app),
                new PackRankViewModel(),
                new ISessionAction[]
                {
                    new ZensaRix.Performance.Pack.DailyPunnetFunctionsVM(app, messageStream, punnetIssueQuery, punnetTypeQuery),
                    new PieceRateCalcViewModel()
                },
                new ISessionAction[]
                {
                    new WorkerSnapOffVM(messageStream, activityQuery, locationQuery, workQuery,settingsQuery),
                    new WorkerPerfRecordsVM(messageStream, activityQuery, locationQuery, null)
                },
                PackPunnetPerfReporter.Create(app.OutputFolder, app.Logger));
        }


        /// <summary>
        /// Tray packing page: like the punnet page, but with tray packing functions and the generic
        /// reporter.
        /// </summary>
        public static PerfPageViewModel CreatePackTrayPage(
            string title,
            IMessageStream messageStream,
            FarmAppSettings app,
            IAppSettingsQuery settingsQuery,
            IOrgConfigQuery configQuery,
            ISessionQuery sessionQuery,
            IActivityQuery activityQuery,
            ILocationQuery locationQuery,
            IWorkQuery workQuery,
            IContractorQuery contractorQuery,
            Yummy.Packing.ITrayPackingQuery trayQuery,
            IPunnetTypeQuery punnetTypeQuery)
        {
            return new PerfPageViewModel(title, messageStream, app, settingsQuery, configQuery, sessionQuery, activityQuery, contractorQuery,
                new PerfSessionsViewModel(messageStream, app),
                new HeaderStatsViewModel(title),
                new UnitRatesApprovalViewModel(messageStream, app),
                new PackRankViewModel(),
                new ISessionAction[]
                {
                    new ZensaRix.Performance.Pack.PackTrayFunctionsVM(app, messageStream, trayQuery, punnetTypeQuery),
                    new PieceRateCalcViewModel()
                },
                new ISessionAction[]
                {
                    new WorkerSnapOffVM(messageStream, activityQuery, locationQuery, workQuery,settingsQuery),
                    new WorkerPerfRecordsVM(messageStream, activityQuery, locationQuery, null)
                },
                PerfReporter.Create(app.OutputFolder, app.Logger));
        }


        /// <summary>
        /// Piece-work page: the generic layout, with piece-rate calculation as its only full
        /// action.
        /// </summary>
        public static PerfPageViewModel CreatePiecePage(
            string title,
            IMessageStream messageStream,
            FarmAppSettings app,
            IAppSettingsQuery settingsQuery,
            IOrgConfigQuery configQuery,
            ISessionQuery sessionQuery,
            IActivityQuery activityQuery,
            ILocationQuery locationQuery,
            IWorkQuery workQuery,
            IContractorQuery contractorQuery)
        {
            return new PerfPageViewModel(title, messageStream, app, settingsQuery, configQuery, sessionQuery, activityQuery, contractorQuery,
                new PerfSessionsViewModel(messageStream, app),
                new HeaderStatsViewModel(title),
                new UnitRatesApprovalViewModel(messageStream, app),
                new RankingViewModel(),
                new ISessionAction[]
                {
                    new PieceRateCalcViewModel()
                },
                new ISessionAction[]
                {
                    new WorkerSnapOffVM(messageStream, activityQuery, locationQuery, workQuery,settingsQuery),
                    new WorkerPerfRecordsVM(messageStream, activityQuery, locationQuery, null)
                },
                PerfReporter.Create(app.OutputFolder, app.Logger));
        }


        /// <summary>
        /// Every factory ends here. The child view models are kept as given, and both action lists
        /// are copied into new observable collections. The subscriptions are wired last, so the
        /// collections and commands their handlers touch already exist.
        /// </summary>
        public PerfPageViewModel(
            string title,
            IMessageStream messageStream,
            FarmAppSettings app,
            IAppSettingsQuery settingsQuery,
            IOrgConfigQuery configQuery,
            ISessionQuery sessionQuery,
            IActivityQuery activityQuery,
            IContractorQuery contractorQuery,
            IPerfSessions sessionsVM,
            IPerfSessionHeader sessionHeaderVM,
            IPerfUnitPresenter rateApprovalVM,
            IPerfRanking rankingsVM,
            IEnumerable<ISessionAction> sessionActions,
            IEnumerable<ISessionAction> miniActions,
            Task<IPerfReporter> reporterFactory)
        {
            this.Title = title;
            this.messageStream = messageStream;
            this.app = app;
            this.settingsQuery = settingsQuery;
            this.configQuery = configQuery;
            this.sessionQuery = sessionQuery;
            this.activityQuery = activityQuery;
            this.contractorQuery = contractorQuery;

            this.SessionsSelector = sessionsVM;
            this.HeaderStats = sessionHeaderVM;
            this.RateApproval = rateApprovalVM;
            this.Rankings = rankingsVM;
            this.SessionActions = new ObservableCollection<ISessionAction>(sessionActions);
            this.MiniActions = new ObservableCollection<ISessionAction>(miniActions);
            this.reporterFactory = reporterFactory;

            // The Payroll role is checked once, at construction, so later role changes for the
            // user are not reflected.
            this.CanHandlePayroll = app.YummyUser.IsInRole("Payroll");
            this.localConfig = app.LocalConfig;

            ScreenMode = ScreenStates.Ready;
            BodyMode = SessionBodyMode.RankingState;
            Sessions = new ObservableCollection<WorkSessionVM>();
            CSessions = new ObservableCollection<ISessionStats>();
            allPerfWorkers = new List<PerfWorkerPay>();
            PerfWorkers = new ObservableCollection<PerfWorkerPay>();
            SessionRates = new ObservableCollection<SessionRate>();
            ExportCommand = new DelegateCommand<string>(ExecuteExport);
            ShowFunctionCommand = new DelegateCommand<string>(ExecuteShowFunction);
            // A session selection starts the whole per-session load chain through
            // handleSessionChanged.
            SessionsSelector.SessionSelected.Subscribe(handleSessionChanged);
            // Only presenters that can approve rates raise RateChanged; a presenter that only
            // shows totals is left unsubscribed.
            if (this.RateApproval is IPerfRateApprover approver)
            {
                approver.RateChanged.Subscribe(unit_RateChanged);
            }
            Rankings.WorkersSelected.Subscribe(handleSelectedWorkersChanged);
        }

        /// <summary>
        /// Clears every full and mini action before loading, so no panel keeps workers from the
        /// previous session. The header gets the new session straight away, while the workers are
        /// still loading.
        /// </summary>
        async void handleSessionChanged(ISessionStats session)
        {
            SelectedSession = session;
            HeaderStats.LoadSession(session);
            foreach (var action in SessionActions)
                action.Clear();
            foreach (var action in MiniActions)
                action.Clear();
            await LoadPerformance();
        }

        /// <summary>
        /// A changed unit rate changes pay figures, so only the header totals are recalculated; the
        /// worker lists are not rebuilt.
        /// </summary>
        void unit_RateChanged(WorkSessionUnitVM unit)
        {
            HeaderStats.Recalculate();
        }

        /// <summary>
        /// Passes the ranking's worker selection to both action lists; actions that are not
        /// IWorkerAction never see it.
        /// </summary>
        void handleSelectedWorkersChanged(IEnumerable<PerfWorkerPay> workers)
        {
            foreach (var action in SessionActions)
            {
                if (action is IWorkerAction workerAction)
                    workerAction.SelectWorkers(workers);
            }
            foreach (var action in MiniActions)
            {
                if (action is IWorkerAction workerAction)
                    workerAction.SelectWorkers(workers);
            }
        }


        /* public ViewModels */
        public DateTime WorkDate { get; protected set; }
        public bool CanHandlePayroll { get; protected set; }
        public IPerfSessions SessionsSelector { get; private set; }
        public IPerfSessionHeader HeaderStats { get; private set; }
        public IPerfUnitPresenter RateApproval { get; private set; }
        public IPerfRanking Rankings { get; private set; }
        public ObservableCollection<ISessionAction> SessionActions { get; private set; }
        public ObservableCollection<ISessionAction> MiniActions { get; private set; }

        public IPerfReporter Reporter { get; private set; }
        public ListCollectionView ReportNamesCV { get; private set; }

        /// <summary>
        /// Setting this re-filters at once through displayPerfData, without fetching anything. That
        /// includes the reset to the all-employers entry in rebuildFilterLists.
        /// </summary>
        public Contractor SelectedContractor
        {
            get { return selectedContractor; }
            set
            {
                selectedContractor = value;
                RaisePropertyChanged("SelectedContractor");
                displayPerfData();
            }
        }

        /* main lists */
        public ObservableCollection<ISessionStats> CSessions { get; private set; }
        public ObservableCollection<WorkSessionVM> Sessions { get; private set; }
        public ObservableCollection<PerfWorkerPay> PerfWorkers { get; private set; }
        public ISessionStats SelectedSession { get; private set; }
        public ObservableCollection<SessionRate> SessionRates { get; private set; }


        /// <summary>
        /// Every event of the shown workers, flattened by displayPerfData; null from a
        /// LoadPerformance reset until the next display.
        /// </summary>
        public IEnumerable<IPerfEvent> PerfEvents
        {
            get { return perfEvents; }
            set { perfEvents = value; this.OnPropertyChanged(nameof(PerfEvents)); }
        }
        /// <summary>
        /// Time records of the shown workers, flattened the same way and reset to null at the same
        /// points.
        /// </summary>
        public IEnumerable<WorkerTime> WorkerTimes
        {
            get { return workerTimes; }
            set { workerTimes = value; this.OnPropertyChanged(nameof(WorkerTimes)); }
        }
        public string Message
        {
            get { return message; }
            set { message = value; RaisePropertyChanged("Message"); }
        }
        /// <summary>
        /// While this is Loading, a second LoadSessions call returns without doing anything.
        /// </summary>
        public ScreenStates ScreenMode
        {
            get { return screenMode; }
            set { screenMode = value; RaisePropertyChanged("ScreenMode"); }
        }
        /// <summary>
        /// RankingState shows the rankings; BodyFunctionState shows SelectedFunction in the body.
        /// </summary>
        public SessionBodyMode BodyMode
        {
            get { return bodyMode; }
            set { bodyMode = value; RaisePropertyChanged("BodyMode"); }
        }

        public ISessionAction SelectedFunction
        {
            get { return selectedFunction; }
            set { selectedFunction = value; RaisePropertyChanged("SelectedFunction"); }
        }

        public DelegateCommand<string> ExportCommand { get; set; }
        public DelegateCommand<string> ShowFunctionCommand { get; set; }

        /// <summary>
        /// Does nothing while no workers are shown. It exports the filtered PerfWorkers, so the
        /// employer filter applies. The file name joins the report type and WorkDate in short date
        /// form, so a type "Daily" gives "Performance Daily &lt;date&gt;.csv". Only opening the
        /// produced file is inside the try, and an error there is shown in Message.
        /// </summary>
        async void ExecuteExport(string reportType)
        {
            if (PerfWorkers.Count == 0)
                return;
            var reporter = await reporterFactory;
            var outfile = await reporter.RunReport(reportType, PerfWorkers, $"Performance {reportType} {WorkDate:d}.csv");
            try
            {
                // UseShellExecute makes the system open the file with the program associated with
                // its extension.
                System.Diagnostics.Process.Start(new ProcessStartInfo(outfile) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Titles are matched ignoring case, and a name that matches no full action returns the
        /// body to the rankings. If a session and workers are present, the chosen action is filled
        /// at once; otherwise LoadPerformance calls this again after its load finishes.
        /// </summary>
        void ExecuteShowFunction(string function)
        {
            var action = SessionActions.FirstOrDefault(a => a.Title.ToLower() == function.ToLower());
            if (action == null)
            {
                SelectedFunction = null;
                BodyMode = SessionBodyMode.RankingState;
                return;
            }
            SelectedFunction = action;
            BodyMode = SessionBodyMode.BodyFunctionState;
            if (SelectedSession != null && PerfWorkers != null)
            {
                action.LoadSession(SelectedSession, PerfWorkers);
            }
        }

        // METHODS
        async Task LoadSessions(DateTime date)
        {
            // Re-entry guard: a call during a load returns before WorkDate or any list is touched.
            if (this.ScreenMode == ScreenStates.Loading)
                return;
            // WorkDate must be set before LoadLists starts, because LoadLists reads it for the
            // config lookup.
            WorkDate = date;
            // Every list and child view model is emptied first, so a failed load leaves a blank
            // screen rather than the previous day's data.
            CSessions.Clear();
            Sessions.Clear();
            SessionsSelector.Clear();
            Rankings.Clear();
            HeaderStats.Clear();
            RateApproval.Clear();
            ScreenMode = ScreenStates.Loading;
            BodyMode = SessionBodyMode.RankingState;

            try
            {
                ShowMessage($"loading {date:dddd d MMMM}");
                // The lists load while the session query runs. Both must finish before
                // rebuildFilterLists, which needs allContractors.
                var tLists = LoadLists();
                var csessions = await sessionQuery.GetSessionsAsync(WorkDate);
                await tLists;
                if (csessions.Success)
                {
                    foreach (var item in csessions.Result)
                        CSessions.Add(item);
                    // Sessions holds daily groupings built from the raw sessions, while CSessions
                    // keeps the raw ones for the employer filter.
                    foreach (var item in WorkSessionVM.GetDailySessions(csessions.Result))
                        Sessions.Add(item);
                    ShowMessage(null);
                }
                else
                {
                    // After a failure the filter list is still rebuilt, holding only the
                    // all-employers entry.
                    ShowError(csessions.Message);
                }
                rebuildFilterLists();
                // set the sessions
                if (Sessions.Count > 0)
                {
                    SessionsSelector.LoadSessions(Sessions);
                }
            }
            catch (Exception ex)
            { ShowError("!! " + ex.Message); }

            // This runs after the catch, so the screen leaves Loading even when the query or a
            // list load threw.
            if (Sessions.Count == 0)
            {
                ScreenMode = ScreenStates.GotNothing;
            }
            else
            {
                ScreenMode = ScreenStates.Ready;
                // The performance load for this session comes from the selector's SessionSelected
                // stream, not from this method directly.
                SessionsSelector.SelectFirst();
            }
        }



        public override async void OnNavigatedTo()
        {
            base.OnNavigatedTo();
        }

        /// <summary>
        /// Reports are loaded first, so the export choices exist before the sessions arrive.
        /// </summary>
        public async Task RunQuery(DateTime date)
        {
            await LoadReports();
            await LoadSessions(date);
        }

        /// <summary>
        /// Every worker-based view is reset before the no-session return, so an empty selection
        /// clears the screen.
        /// </summary>
        private async Task LoadPerformance()
        {
            allPerfWorkers.Clear();
            PerfWorkers.Clear();
            // reset the controls
            Rankings.Clear();
            RateApproval.Clear();
            SessionRates.Clear();
            PerfEvents = null;
            WorkerTimes = null;
            // The session is captured here so the results can be checked against the current
            // selection after the awaits.
            var sess = SelectedSession;
            if (sess is null)
                return;
            List<IPerfWorker> sessionperfs = new();
            try
            {
                ShowMessage($"Loading {sess.WorkDate:ddd} {sess.ActivityName} {sess.DivisionName} {sess.LocationName}");
                // Session data and rates are requested at the same time, and both are awaited
                // before either is used.
                var t1 = sessionQuery.GetSessionDataAsync(sess.GetVars(), false);
                var t2 = sessionQuery.GetRatesAsync(sess.GetVars());

                await Task.WhenAll(t1, t2);
                // If another session was picked while this one loaded, these results are dropped;
                // the newer selection's own load fills the lists.
                if (sess != SelectedSession) return; // another selected session
                // A load of the same session that finished first has already filled the workers,
                // so this one stops to avoid adding them twice.
                if (allPerfWorkers.Any()) return; // already loaded
                var rates = await t2;
                if (rates.Success)
                {
                    foreach (var r in rates.Result)
                        SessionRates.Add(r);
                }
                var res = await t1;

                if (res.Success)
                {
                    foreach (var perf in res.Result)
                    {
                        // Ties each performance record to the session it was loaded for.
                        perf.SetSession(sess);
                        sessionperfs.Add(perf);
                    }
                    ShowMessage(null);
                }
                else
                {
                    ShowError(res.Message);
                }
            }
            catch (Exception ex) { ShowError("!! " + ex.Message); }
            // One pay calculator instance is shared by every worker built below.
            var payCalc = new HortAward2022();

            // Workers are sorted by units per hour, highest first. For example, rates of 40, 25
            // and 32 are stored as 40, 32, 25, and the filter in displayPerfData keeps that order.
            // When the load failed, the list stays empty and an empty display follows.
            foreach (var item in sessionperfs.OrderByDescending(a => a.UnitsPerHour))
            {
                var ppay = new PerfWorkerPay(item, payCalc);
                allPerfWorkers.Add(ppay);
            }
            displayPerfData();
            // Reopens the chosen function, so it shows the new session's workers.
            if (SelectedFunction != null)
                ExecuteShowFunction(SelectedFunction.Title);
        }

        /// <summary>
        /// Rebuilds PerfWorkers from allPerfWorkers using the employer filter. That list then goes
        /// to the rankings, header, rate presenter and mini actions. The full session actions are
        /// only filled through ExecuteShowFunction.
        /// </summary>
        private void displayPerfData()
        {
            PerfWorkers.Clear();
            if (SelectedSession is not null)
            {
                // fill the list
                foreach (var sw in allPerfWorkers.Where((p) =>
                {
                    // With a contractor of Id 7 selected, only workers whose ContractorId is 7
                    // remain; no selection or the Id -1 entry keeps everyone.
                    if (SelectedContractor != null && SelectedContractor.Id != -1)
                        return p.Perf.ContractorId == SelectedContractor?.Id;
                    return true;
                }))
                    PerfWorkers.Add(sw);

                // View models
                Rankings.Load(PerfWorkers);
                // config comes from LoadLists; with no config for the date the reference rate is
                // zero, so no hourly cost is counted and no unit rates are scaled onto the workers.
                HeaderStats.LoadPerformance(PerfWorkers, config?.CasualPayRate ?? 0M);
                // The rate presenter also gets the session's rates and the same reference rate as
                // the header.
                RateApproval.LoadSession(SelectedSession, PerfWorkers, SessionRates, config?.CasualPayRate ?? 0M);
                foreach (var act in MiniActions)
                {
                    act.LoadSession(SelectedSession, PerfWorkers);
                }
                // Event lists
                WorkerTimes = PerfWorkers.SelectMany(p => p.Perf.Times).ToArray();
                PerfEvents = PerfWorkers.SelectMany(p => p.Perf.GetEvents()).ToArray();
            }
            // This runs even without a session. It makes the first mini action current only when
            // none is current, so a user's later choice is kept.
            var miniView = CollectionViewSource.GetDefaultView(MiniActions);
            if (miniView.CurrentItem == null)
            {
                miniView.MoveCurrentToFirst();
            }
        }

        /// <summary>
        /// Three lookups run at once. The config depends on WorkDate, so all three are fetched
        /// again on every date load.
        /// </summary>
        async Task LoadLists()
        {
            var tAct = activityQuery.GetAllAsync();
            var tCon = contractorQuery.GetAllAsync();
            var tConf = configQuery.GetCurrentConfig(this.WorkDate);
            await Task.WhenAll(tAct, tCon, tConf);
            allActivities = (await tAct).ToList();
            allContractors = (await tCon).ToList();
            config = await tConf;
        }

        /// <summary>
        /// Only the first call does anything. ReportNamesCV is replaced from null, so a change
        /// notification is raised before it moves to the first report name.
        /// </summary>
        async Task LoadReports()
        {
            if (Reporter == null)
            {
                Reporter = await reporterFactory;
                reportNames = new(Reporter.ReportNames);
                ReportNamesCV = new(reportNames);
                RaisePropertyChanged("ReportNamesCV"); // for switching
                ReportNamesCV.MoveCurrentToFirst();
            }
        }

        /// <summary>
        /// Once the session data is loaded, rebuild the filter lists
        /// </summary>
        void rebuildFilterLists()
        {
            // Distinct contractor ids across the day's raw sessions; for example, sessions with
            // ids 3, 3 and 5 give 3 and 5.
            var conIds = CSessions.GroupBy(s => s.ContractorId).Select(g => g.Key).ToList();
            // Ids with no matching contractor in allContractors are left out of the filter without
            // error.
            var cons = allContractors.Where(a => conIds.Contains(a.Id));
            ContractorsList.Clear();
            ContractorsList.Add(contractorALL);
            foreach (var item in cons)
            {
                ContractorsList.Add(item);
            }
            // default to all
            SelectedContractor = contractorALL;
        }


        /// <summary>
        /// Sums the units of every daily session into one total per unit, using the shared
        /// GroupByUnit grouping.
        /// </summary>
        void displayPeriodTotals()
        {
            WorkUnitTotals.Clear();
            foreach (var unit in WorkSessionUnit.GroupByUnit(Sessions.SelectMany(s => s.GetUnits()).ToList()))
            {
                WorkUnitTotals.Add(unit);
            }
        }

        /// <summary>
        /// Errors and plain messages share the same Message property; passing null clears it.
        /// </summary>
        void ShowError(string error)
        {
            this.Message = error;
        }

        void ShowMessage(string message)
        {
            this.Message = message;
        }


    }
}
