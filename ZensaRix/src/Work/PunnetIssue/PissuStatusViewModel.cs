/*
 * Holds one week's punnet issue sheet and the actions around it. Load stores the week, its
 * packers' rows, the configured punnet types, all punnet types, workers, contractors, packing
 * records and locations, then starts fetching packed-versus-sold figures in the background. Adding
 * a packer or a punnet type sends openings of nought through the message stream and signals
 * Refresh so the host loads the week again; roll over sends a command and then its accepted event.
 * The two report commands write CSV files and open them through the shell, and GoDeep asks the
 * host to show the full sheet.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using GalviVan.UI;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.List;
using Yummy.Packing.PunnetIssue;
using Yummy.Types;
using System.Windows.Data;
using System.Reactive.Subjects;
using Yummy.App;
using Yummy.Payroll;

namespace ZensaRix.Work.PunnetIssue
{
    public class PissuStatusViewModel : NavigationViewModelBase
    {
        readonly IMessageStream messageStream;
        readonly IPunnetIssueQuery q;
        readonly FarmAppSettings farmApp;

        /// <summary>
        /// Set by Load; getStatusMessage turns it into whether the week can be edited.
        /// </summary>
        PayRunState payRunState;

        IEnumerable<EmployeeSummary> allEmployees;
        IEnumerable<Contractor> contractors;
        /// <summary>
        /// Null until the first Load, and both report commands do nothing while it is.
        /// </summary>
        IEnumerable<PackingPunnet> packingPunnets;

        /// <summary>
        /// GoDeep fires from the sheet command; Refresh fires after openings or a roll over are
        /// saved, asking for the week to be loaded again.
        /// </summary>
        readonly Subject<bool> goDeepSubject = new Subject<bool>();
        readonly Subject<bool> refreshSubject = new Subject<bool>();

        public PissuStatusViewModel()
        { }

        public PissuStatusViewModel(IMessageStream stream, IPunnetIssueQuery q, FarmAppSettings farmApp)
        {
            messageStream = stream;
            this.q = q;
            this.farmApp = farmApp;


            AddPackerCommand = new DelegateCommand(ExecuteAddPacker);
            AddPunnetTypeCommand = new DelegateCommand(ExecuteAddPunnet);

            // Only roll over is disabled before a week is loaded; the other commands check
            // WorkWeek themselves and return.
            RollOverCommand = new DelegateCommand(ExecuteRollOver, CanExecuteInitialise);
            GoSheetCommand = new DelegateCommand(ExecuteGoSheet);
            ReportHistoryCommand = new DelegateCommand(ExecuteReportHistory);
            ReportTotalsCommand = new DelegateCommand(ExecuteReportTotals);

            ActivePunnets = new ObservableCollection<PunnetType>();
            PissuData = new ObservableCollection<EmployeePunnetIssueWeek>();
            PackedVsSoldPunnets = new ObservableCollection<object>();

            OverwriteExistingOpenings = false;
        }

        public YummyWeek WorkWeek { get; private set; }

        public ObservableCollection<EmployeePunnetIssueWeek> PissuData { get; private set; }

        public ObservableCollection<PunnetType> ActivePunnets { get; private set; }
        public ObservableCollection<PunnetType> AllPunnetTypes { get; private set; }
        public ObservableCollection<object> PackedVsSoldPunnets { get; private set; }

        public ListCollectionView AllPunnetsCV { get; private set; }
        /// <summary>The location the roll-over and a packer's quit are recorded against.</summary>
        public ListCollectionView LocationsCV { get; private set; }

        /// <summary>
        /// Worker ids typed by the user; read by Add packer and cleared after a successful add.
        /// </summary>
        public string PackerIdText { get; set; }

        public string RollOverStatusMessage { get; private set; }

        public IObservable<bool> GoDeep => goDeepSubject.AsObservable();

        public IObservable<bool> Refresh => refreshSubject.AsObservable();

        /// <summary>
        /// Passed along with the roll-over command; starts false.
        /// </summary>
        public bool OverwriteExistingOpenings { get; set; }

        public string ReportMessage { get; private set; }

        #region Commands

        public DelegateCommand AddPunnetTypeCommand { get; private set; }
        public DelegateCommand AddPackerCommand { get; private set; }
        public DelegateCommand RollOverCommand { get; private set; }

        public DelegateCommand GoSheetCommand { get; private set; }

        public DelegateCommand ReportHistoryCommand { get; private set; }
        public DelegateCommand ReportTotalsCommand { get; private set; }

        /// <summary>
        /// True once Load has set WorkWeek; raise() re-queries it.
        /// </summary>
        bool CanExecuteInitialise()
        {
            return WorkWeek != null;
        }

        async void ExecuteAddPacker()
        {
            if (WorkWeek == null)
                return;

            // The typed text is matched against all workers; when nothing matches, nothing happens
            // and no message is shown.
            var packers = PissuUITools.ParseEmployeeIdInputText(allEmployees, PackerIdText);

            if (packers.Count() == 0)
                return;

            var pot = packers.First();

            // A packer needs at least one active punnet type, since openings are made per type.
            if (ActivePunnets.Count == 0)
            {
                ReportMessage = "Add a punnet type first";
                raise();
                return;
            }

            // A packer is one with an opening or an issue this week (PissuTools.FindPackers), so a
            // new packer gets an opening of nought for each of the week's punnet types. Packers
            // already on the sheet keep their openings.
            var newIds = packers.Select(p => p.Employee.EmployeeId).Where(id => !PissuData.Any(d => d.EmployeeId == id)).ToArray();
            // If every typed worker is already on the sheet, nothing is sent, no reload happens
            // and the text is still cleared.
            if (await sendOpenings(newIds, ActivePunnets.Select(p => p.PunnetTypeId).ToArray()))
                PackerIdText = "";
            // Raised by hand because PackerIdText's setter does not notify; after a failed send
            // the text stays for another try.
            OnPropertyChanged(nameof(PackerIdText));
        }

        async void ExecuteAddPunnet()
        {
            if (WorkWeek == null)
                return;

            var punnetType = AllPunnetsCV.CurrentItem as PunnetType;

            if (punnetType == null)
                return;

            // A type that is already active is ignored, so each type appears once.
            if (ActivePunnets.Any(a => a.PunnetTypeId == punnetType.PunnetTypeId))
                return;

            // The type is listed before anything is sent and stays listed if a send fails.
            ActivePunnets.Add(punnetType);

            // The sheet's columns come from the week's events (PissuTools.ScanForConfig), so the
            // type is opened at nought for each packer of the week.
            await sendOpenings(PissuData.Select(d => d.EmployeeId).ToArray(), new[] { punnetType.PunnetTypeId });
        }

        /// <summary>
        /// Sends an opening of nought at the start of the week for each packer and punnet type,
        /// then asks for the week to be loaded again. With nothing to send (a punnet type added
        /// before any packer) the week is not reloaded, so the type stays for Add packer. False
        /// when a send failed.
        /// </summary>
        async Task<bool> sendOpenings(int[] employeeIds, int[] punnetTypeIds)
        {
            if (employeeIds.Length == 0 || punnetTypeIds.Length == 0)
                return true;

            // Openings are stamped one hour after WorkWeek.Date.
            var openedAt = new DateTimeOffset(WorkWeek.Date.AddHours(1));
            // Sends go one at a time, one event per packer and type pair: two packers and three
            // types make six events. The first failure stops the loop, and events already sent
            // stay sent.
            foreach (var employeeId in employeeIds)
                foreach (var punnetTypeId in punnetTypeIds)
                {
                    var result = await messageStream.SendAsync(new PunnetBalanceOpenedEvent(Guid.NewGuid(), employeeId, openedAt, punnetTypeId, 0, null));
                    if (!result.Success)
                    {
                        ReportMessage = "Saving failed: " + result.Message;
                        raise();
                        return false;
                    }
                }
            // Refresh fires once after all the sends, not once per event.
            refreshSubject.OnNext(true);
            return true;
        }

        /// <summary>
        /// Carries last week's closing balances into this week's openings at the chosen location.
        /// </summary>
        async void ExecuteRollOver()
        {
            // Without a chosen location, roll over does nothing and shows no message.
            if (WorkWeek == null || !(LocationsCV?.CurrentItem is Location location))
                return;

            RollOverStatusMessage = "rolling over...";
            raise();
            var cmd = new RollOverBalancesCommand(Guid.NewGuid(), WorkWeek.Date, location.Id, OverwriteExistingOpenings);
            var result = await messageStream.SendAsync(cmd);
            // The accepted event stays local; the punnet issue store is its consumer.
            if (result.Success)
                result = await messageStream.SendAsync(cmd.Accept());
            // A failure of either send shows its message, and Refresh fires only when both
            // succeed.
            RollOverStatusMessage = result.Success ? "Rolled over" : "Roll over failed: " + result.Message;
            raise();
            if (result.Success)
                refreshSubject.OnNext(true);
        }

        void ExecuteGoSheet()
        {
            if (WorkWeek == null)
                return;

            goDeepSubject.OnNext(true);
        }

        async void ExecuteReportHistory()
        {
            if (WorkWeek == null || packingPunnets == null)
                return;

            ReportMessage = "loading...";
            raise();

            // The file is named after the week's date in yyyy-MM-dd form.
            var name = $"Punnet Issue History {WorkWeek.Date:yyyy-MM-dd}.csv";

            var r = await PissueReporter.Create(farmApp.OutputFolder, farmApp.Logger);

            // Each packing record becomes a display row, resolved against workers, all punnet
            // types and contractors, before the sheet is written.
            var pps = packingPunnets.Select(a => PackingPunnetDisplayVM.From(a, allEmployees, AllPunnetTypes, contractors)).ToArray();

            var path = await r.HistorySheet(pps, name);

            // The written file is opened with its associated program through the shell.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = true });

            // Clearing ReportMessage also makes CanReport true again.
            ReportMessage = null;
            raise();
        }

        async void ExecuteReportTotals()
        {
            if (WorkWeek == null || packingPunnets == null)
                return;

            ReportMessage = "loading...";
            raise();

            // The season is found from the week's date and the organisation's season start month,
            // and the totals cover its whole span.
            var season = YummySeason.FromDate(WorkWeek.Date, farmApp.Org.SeasonStartMonth);

            var name = $"Punnet Issue Totals {season}.csv";

            var totals = await q.GetPackerTotalsAsync(season.StartDate, season.EndDate);

            var r = await PissueReporter.Create(farmApp.OutputFolder, farmApp.Logger);

            var path = await r.PackerTotals(totals, AllPunnetTypes, allEmployees, name);

            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = true });

            ReportMessage = null;
            raise();
        }

        /// <summary>
        /// True while no report or error message is showing.
        /// </summary>
        bool CanReport()
        {
            return string.IsNullOrEmpty(ReportMessage);
        }

        #endregion

        (bool canEdit, string message) getStatusMessage()
        {
            // Checks run in order: no week, then no packing data, then a finalised pay run;
            // anything else can be edited and gets an empty message.
            if (WorkWeek == null)
                return (false, "No current week");

            if (payRunState == PayRunState.NotApplicable)
                return (false, "No packing data");
            else if (payRunState == PayRunState.Finalised)
                return (false, "Paid");

            return (true, "");
        }

        public void Load(YummyWeek week,
            PunnetIssuePayRunConfig config,
            PayRunState payRunState,
            IEnumerable<EmployeePunnetIssueWeek> pissu,
            IEnumerable<PackingPunnet> packingPunnets,
            IEnumerable<PunnetType> allPunnets,
            IEnumerable<EmployeeSummary> allEmployees,
            IEnumerable<Contractor> contractors,
            IEnumerable<Location> locations)
        {
            this.payRunState = payRunState;

            this.allEmployees = allEmployees;
            this.contractors = contractors;
            this.packingPunnets = packingPunnets;

            // The punnet type and location views are built anew on each load.
            AllPunnetTypes = new ObservableCollection<PunnetType>(allPunnets);

            AllPunnetsCV = new ListCollectionView(AllPunnetTypes);
            // The chosen location is kept from one week to the next.
            var location = (LocationsCV?.CurrentItem as Location)?.Id;
            // The old location's id is read before the view is replaced and then matched by id in
            // the new list; when it is absent, the new view's own current item stands.
            LocationsCV = new ListCollectionView(locations.ToList());
            var same = locations.FirstOrDefault(l => l.Id == location);
            if (same != null)
                LocationsCV.MoveCurrentTo(same);

            // Active types come from the week's config and rows from the week's data, replacing
            // those of the previous load.
            ActivePunnets.Clear();
            PissuData.Clear();

            foreach (var p in config.PunnetTypes)
                ActivePunnets.Add(p);

            foreach (var d in pissu)
                PissuData.Add(d);

            // WorkWeek is set only after the lists are filled, and raise() then enables roll over.
            WorkWeek = week;

            raise();

            // The packed-versus-sold fetch is started without waiting, so Load returns before it
            // ends.
            loadOtherData();
        }

        async Task loadOtherData()
        {
            // The week is rebuilt from WorkWeek's date before the await, so it can be compared
            // with WorkWeek afterwards.
            var week = YummyWeek.FromDate(WorkWeek.Date);

            PackedVsSoldPunnets.Clear();

            var effs = await q.GetPackedVsSoldAsync(week);

            // Results are dropped once WorkWeek no longer compares equal to the week asked for, so
            // a slow query does not fill in a later week's list.
            if (week != WorkWeek)
                return;

            foreach (var e in effs)
                PackedVsSoldPunnets.Add(e);
        }

        /// <summary>
        /// WorkWeek, AllPunnetsCV, LocationsCV, ReportMessage and RollOverStatusMessage have
        /// setters that do not notify, so the view
        /// only hears of them through this method.
        /// </summary>
        void raise()
        {
            OnPropertyChanged(nameof(WorkWeek));
            OnPropertyChanged(nameof(AllPunnetsCV));
            OnPropertyChanged(nameof(ReportMessage));
            OnPropertyChanged(nameof(LocationsCV));
            OnPropertyChanged(nameof(RollOverStatusMessage));

            // Roll over and both report commands are re-queried after any change.
            RollOverCommand.RaiseCanExecuteChanged();

            ReportHistoryCommand.RaiseCanExecuteChanged();
            ReportTotalsCommand.RaiseCanExecuteChanged();
        }
    }

    public class PotentialPacker
    {
        /// <summary>
        /// State is set once at construction; IsIncluded starts true, can be set either way and is
        /// turned off by DontInclude.
        /// </summary>
        public EmployeeSummary Employee { get; private set; }
        public PotentialPackerState State { get; private set; }
        public bool IsIncluded { get; set; }

        public PotentialPacker(EmployeeSummary employee, PotentialPackerState state)
        {
            Employee = employee;
            State = state;
            IsIncluded = true;
        }

        public string StateDescription
        {
            // Any state other than the three listed shows as empty text.
            get => State switch
            {
                PotentialPackerState.Active => "active",
                PotentialPackerState.HasBalance => "active last week",
                PotentialPackerState.New => "new",
                _ => ""
            };
        }

        public void DontInclude()
        {
            IsIncluded = false;
        }
    }
}
