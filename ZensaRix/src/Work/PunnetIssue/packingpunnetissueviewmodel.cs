/*
 * Drives the punnet issue screen for one week, switching among a status, a sheet and a day child
 * view model that it creates and listens to. RunQuery loads the shared lookup lists once, then the
 * week's pay-run state and packing punnet events, and ReDisplay feeds whichever child is on screen
 * from those cached arrays. Child events move the screen: going deep shows the sheet, picking a
 * day shows that day, and done or refresh events reload the week. PissuUITools picks candidate
 * packers from events or typed ids and sends count corrections on the stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using Prism.Commands;
using Prism.Events;

using Dorrafen.Report;

using Yummy.Contractors;
using Yummy.Employees;
using Yummy.Payroll;
using Yummy.App;
using Yummy.Types;
using GalviVan.UI;
using Yummy.Packing.PunnetIssue;

using Yummy.List;

namespace ZensaRix.Work.PunnetIssue
{
    public class PackingPunnetIssueViewModel : NavigationViewModelBase, ILoadByDate
    {
        public bool ShowLoading
        {
            get { return isLoading; }
            set
            {
                isLoading = value;
                OnPropertyChanged(nameof(ShowLoading));
            }
        }
        /// <summary>
        /// ShowStatus, ShowSheet and ShowDay are computed from screenState, so at most one is true
        /// at a time; they are re-announced only through raise.
        /// </summary>
        public bool ShowStatus
        {
            get { return screenState == PissuScreenStates.Status; }
        }
        public bool ShowSheet
        {
            get { return screenState == PissuScreenStates.Sheet; }
        }
        public bool ShowDay
        {
            get { return screenState == PissuScreenStates.Day; }
        }

        public YummyWeek WorkWeek { get; private set; }
        public PissuStatusViewModel PissuStatusVM { get; private set; }
        public PissuSheetViewModel PissuSheetVM { get; private set; }
        public PissuDayViewModel PissuDayVM { get; private set; }
        public string StatusMessage { get; private set; }
        public DateTime StartDate { get; private set; }
        public DateTime EndDate { get; private set; }

        /// <summary>
        /// Starts at the current time; OnNavigatedTo and the week buttons replace it with a week's
        /// Date.
        /// </summary>
        DateTime selectedWeek = DateTime.Now;
        public DateTime SelectedWeek
        {
            get
            {
                return selectedWeek;
            }
            set
            {
                selectedWeek = value;
                OnPropertyChanged(nameof(SelectedWeek));
            }
        }

        PissuScreenStates screenState;
        public PissuScreenStates ScreenState
        {
            get { return screenState; }
            set
            {
                if (value != screenState)
                {
                    screenState = value;
                    raise();
                }
            }
        }

        public DelegateCommand<string> LoadWeekCommand { get; private set; }

        /// <summary>
        /// The command parameter picks the direction; any string other than Forward or Backwards
        /// does nothing. SelectedWeek moves first, so the shown date changes before the new week
        /// finishes loading.
        /// </summary>
        async void ExecuteLoadWeek(string direction)
        {
            switch(direction)
            {
                case "Forward":
                    SelectedWeek = YummyWeek.FromDate(SelectedWeek).GetNextWeek().Date;
                    await this.RunQuery(YummyWeek.FromDate(SelectedWeek));
                    break;

                case "Backwards":
                    SelectedWeek = YummyWeek.FromDate(SelectedWeek).GetLastWeek().Date;
                    await this.RunQuery(YummyWeek.FromDate(SelectedWeek));
                    break;
            }
        }

        /// <summary>
        /// Replaced on every RunQuery before DeterminePayrunState turns it into StatusMessage.
        /// </summary>
        private PayRunState payRunState = PayRunState.Uninitialised;

        public override string Title
        {
            get
            {
                return "Punnet Issue";
            }
        }

        public PackingPunnetIssueViewModel()
        {
        }

        public PackingPunnetIssueViewModel(
            IPunnetIssueQuery q,
            IEmployeeQuery employeeQuery,
            IPunnetTypeQuery punnetTypeQuery,
            IMessageStream stream,
            FarmAppSettings appSettings,
            IContractorQuery contractorQuery,
            ILocationQuery locationQuery
            )
        {
            this.q = q;
            messageStream = stream;
            this.employeeQuery = employeeQuery;
            this.punnetTypeQuery = punnetTypeQuery;
            this.appSettings = appSettings;
            this.contractorQuery = contractorQuery;
            this.locationQuery = locationQuery;

            // The child view models share the message stream; only the status one gets the query,
            // and the other two are given their data through Load.
            this.PissuStatusVM = new PissuStatusViewModel(messageStream, q, appSettings);
            this.PissuSheetVM = new PissuSheetViewModel(messageStream, appSettings.Org);
            this.PissuDayVM = new PissuDayViewModel(messageStream, appSettings.Org);

            // GoDeep switches between sheet and status, Refresh reloads the week, GoDay opens a
            // day, and a sheet reaching Done returns to status.
            this.PissuStatusVM.GoDeep.Subscribe(onGoDeep);
            this.PissuStatusVM.Refresh.Subscribe(onRefresh);
            this.PissuSheetVM.GoDay.Subscribe(onGoDay);
            this.PissuSheetVM.StateChanged.Subscribe(onSheetDone);
            // A quit or an erase on the day reloads the week and shows the same day again.
            this.PissuDayVM.Refresh.Subscribe(async _ =>
            {
                await this.RunQuery(WorkWeek);
                onGoDay(selectedDay);
            });
            // A day reaching Done goes back the same way a finished sheet does, through
            // onGoDeep(false).
            this.PissuDayVM.StateChanged.Subscribe((s) =>
            {
                if (s == ScreenStates.Done)
                {
                    onGoDeep(false);
                }
            });

            OnPropertyChanged("PissuStatusVM");

            // Starts on the status screen; the setter notifies only if this differs from the
            // field's default value.
            ScreenState = PissuScreenStates.Status;

            this.LoadWeekCommand = new DelegateCommand<string>(ExecuteLoadWeek);
        }

        public Task RunQuery(DateTime workDate)
        {
            var week = YummyWeek.FromDate(workDate);
            return RunQuery(week);
        }

        /// <summary>
        /// Loads a week in stages. StartDate is the week's Date and EndDate six days later, so a
        /// week starting on the 3rd spans the 3rd to the 9th. WorkWeek is set first, and after each
        /// await the run stops if WorkWeek no longer matches week, so a slower, older load never
        /// overwrites a newer one.
        /// </summary>
        public async Task RunQuery(YummyWeek week)
        {
            ShowLoading = true;
            WorkWeek = week;
            StartDate = week.Date;
            EndDate = StartDate.AddDays(6);
            raise();

            // The lookup lists load once and are reused for every later week.
            await LoadLists();

            if (WorkWeek != week) return;

            // Pay-run state must be stored before DeterminePayrunState reads it; that call also
            // picks the sheet or status screen, so a Day screen is left on any reload.
            this.payRunState = await q.GetPayRunStateAsync(week);
            await DeterminePayrunState(week);

            if (WorkWeek != week) return;

            var packingPunnets = await q.GetPackingPunnetsAsync(week);
            if (WorkWeek != week) return;

            this.weekPackingPunnets = packingPunnets.ToArray();
            if (WorkWeek != week) return;

            await ReDisplay();
            if (WorkWeek != week) return;

            ShowLoading = false;
            raise();
        }

        /// <summary>
        /// Rebuilds the config and per-employee issue weeks from the cached arrays without querying
        /// again, so it is cheap to call on each screen change; before any week is loaded it
        /// returns at once.
        /// </summary>
        private async Task ReDisplay()
        {
            if (WorkWeek == null)
                return;

            var week = WorkWeek;

            PunnetIssuePayRunConfig config = PissuTools.ScanForConfig(
                week,
                allEmployees,
                allPunnetTypes,
                weekPackingPunnets);

            // Each issue week is stamped with the app settings' username, station name and org
            // code.
            var weekEmployeeIssueWeeks = EmployeePunnetIssueWeek.FromEvents(
                config,
                weekPackingPunnets,
                this.allContractors,
                appSettings.YummyUser.Username,
                appSettings.StationName,
                appSettings.Org.Code
                );

            // Only the view being shown is reloaded here.
            if (ScreenState == PissuScreenStates.Status)
            {
                PissuStatusVM.Load(
                    week,
                    config,
                    payRunState,
                    weekEmployeeIssueWeeks,
                    weekPackingPunnets,
                    allPunnetTypes,
                    allEmployees,
                    allContractors,
                    allLocations
                    );
            }
            else if (ScreenState == PissuScreenStates.Sheet)
            {
                this.PissuSheetVM.Load(
                    week,
                    config,
                    weekEmployeeIssueWeeks,
                    allPunnetTypes
                    );
            }
            else if (ScreenState == PissuScreenStates.Day)
            {
                // Passes the location selected on the status view, or null when its list has no
                // current item.
                this.PissuDayVM.Load(
                    selectedDay,
                    config,
                    weekEmployeeIssueWeeks,
                    (PissuStatusVM.LocationsCV?.CurrentItem as Location)?.Id,
                    weekPackingPunnets
                    );
            }
        }

        /// <summary>
        /// Each visit resets to the current week and reloads it; the returned task is not awaited,
        /// so navigation finishes before the data arrives.
        /// </summary>
        public override void OnNavigatedTo()
        {
            base.OnNavigatedTo();

            SelectedWeek = YummyWeek.FromDate(DateTime.Now).Date;
            RunQuery(YummyWeek.FromDate(SelectedWeek));
        }

        /// <summary>
        /// Returns Loading without touching the screen when week is no longer the current one;
        /// otherwise publishes the pay-run state as text and shows the sheet if goDeep is set, else
        /// the status screen.
        /// </summary>
        private async Task<PissuScreenStates> DeterminePayrunState(YummyWeek week)
        {
            if (WorkWeek == null || !WorkWeek.Equals(week))
            {
                return PissuScreenStates.Loading;
            }

            this.StatusMessage = payRunState.ToString();
            OnPropertyChanged(nameof(this.StatusMessage));

            var ss = goDeep ? PissuScreenStates.Sheet : PissuScreenStates.Status;

            ScreenState = ss;

            return ss;
        }

        // subscriptions

        private void onSheetDone(ScreenStates newState)
        {
            if (newState == ScreenStates.Done)
            {
                onGoDeep(false);
            }
        }

        /// <summary>
        /// True shows the sheet from data already loaded; false reloads the whole week, and because
        /// goDeep is now false, that reload ends on the status screen.
        /// </summary>
        private async void onGoDeep(bool deep)
        {
            goDeep = deep;

            if (goDeep)
            {
                ScreenState = PissuScreenStates.Sheet;
                await ReDisplay();
            }
            else
            {
                ShowLoading = true;
                raise();
                await this.RunQuery(WorkWeek);
                ShowLoading = false;
            }
            raise();
        }

        private async void onGoDay(DateTime day)
        {
            // The week is already loaded: the day is shown from it. Running the week's query again
            // here would put the screen back on the sheet.
            selectedDay = day;
            ScreenState = PissuScreenStates.Day;
            await ReDisplay();
            raise();
        }

        /// <summary>
        /// The flag from the status view is ignored; any refresh reloads the current week.
        /// </summary>
        private async void onRefresh(bool ok)
        {
            await RunQuery(WorkWeek);
        }

        // load lists

        private async Task LoadLists()
        {
            // The four lists load one after another on first use only; allPunnetTypes being set is
            // the sign they are loaded.
            if (allPunnetTypes == null)
            {
                allPunnetTypes = (await punnetTypeQuery.GetAllAsync()).ToArray();
                allEmployees = (await employeeQuery.GetAllAsync()).ToArray();
                allContractors = (await contractorQuery.GetAllAsync()).ToArray();
                allLocations = (await locationQuery.GetAllAsync()).ToArray();
            }
        }

        /// <summary>
        /// Re-announces every derived or privately set display property, since those properties
        /// raise nothing themselves.
        /// </summary>
        private void raise()
        {
            OnPropertyChanged(nameof(StatusMessage));
            OnPropertyChanged(nameof(WorkWeek));
            OnPropertyChanged(nameof(ShowLoading));
            OnPropertyChanged(nameof(ShowStatus));
            OnPropertyChanged(nameof(ShowSheet));
            OnPropertyChanged(nameof(ShowDay));
            OnPropertyChanged(nameof(StartDate));
            OnPropertyChanged(nameof(EndDate));
        }

        private readonly IPunnetIssueQuery q;
        private readonly IEmployeeQuery employeeQuery;
        private readonly IPunnetTypeQuery punnetTypeQuery;
        private readonly IContractorQuery contractorQuery;
        private readonly ILocationQuery locationQuery;
        private readonly IMessageStream messageStream;
        private readonly FarmAppSettings appSettings;
        private bool isLoading;
        /// <summary>
        /// Remembers whether the sheet was requested, so a week reload returns to the sheet rather
        /// than the status screen.
        /// </summary>
        private bool goDeep;
        private PunnetType[] allPunnetTypes;
        private EmployeeSummary[] allEmployees;
        private PackingPunnet[] weekPackingPunnets;
        private Contractor[] allContractors;
        private Location[] allLocations;
        /// <summary>
        /// The last day opened; the day view's refresh reopens this same day after reloading.
        /// </summary>
        private DateTime selectedDay;
    }

    public static class PissuUITools
    {
        /// <summary>
        /// Returns employees with any opening, issue or closing event this week as Active, plus
        /// those with only a closing last week as HasBalance. Example: week events for 2 and 3 and
        /// last week closings for 1 and 3 give 1 as HasBalance and 2 and 3 as Active, ordered by
        /// EmployeeId. The result is lazy: each enumeration reruns the queries over the inputs.
        /// </summary>
        public static IEnumerable<PotentialPacker> FindPotentialPackers(
            IEnumerable<EmployeeSummary> allEmployees,
            IEnumerable<PackingPunnet> weekEvents,
            IEnumerable<PackingPunnet> lastWeekClosings
            )
        {
            var openings = weekEvents.Where(a => a.IsOpening());
            var issues = weekEvents.Where(a => a.IsIssue());
            var closings = weekEvents.Where(a => a.IsClosing());

            var lastWeekClosingsClosings = lastWeekClosings.Where(a => a.IsClosing());

            var packerIds = openings.Select(a => a.EmployeeId)
                .Concat(issues.Select(i => i.EmployeeId))
                .Concat(closings.Select(c1 => c1.EmployeeId)).Distinct();

            var packers = allEmployees.Where(a => packerIds.Contains(a.EmployeeId)).Select(e => new PotentialPacker(e, PotentialPackerState.Active));

            // Last week's closers already active this week are dropped, so an employee is not
            // listed as both Active and HasBalance.
            var wantLastWeeksPackerIds = lastWeekClosingsClosings.Select(a => a.EmployeeId).Distinct().Where(c => !packerIds.Contains(c));

            var lastWeekPackers = allEmployees.Where(a => wantLastWeeksPackerIds.Contains(a.EmployeeId)).Select(e => new PotentialPacker(e, PotentialPackerState.HasBalance));

            var all = packers.Concat(lastWeekPackers);

            return all.OrderBy(p => p.Employee.EmployeeId);
        }

        /// <summary>
        /// Reads one id per line, with either CRLF or LF endings; lines that don't parse as
        /// integers are skipped and ids with no employee are dropped. Matches come out as New, in
        /// allEmployees order rather than input order, and a repeated id gives no extra entry.
        /// </summary>
        public static IEnumerable<PotentialPacker> ParseEmployeeIdInputText(
            IEnumerable<EmployeeSummary> allEmployees,
            string inputText
            )
        {
            string[] lines;

            // does your kbd generate /r or /r/n
            if (inputText.Contains("\r\n"))
                lines = inputText.Split(["\r\n"], StringSplitOptions.RemoveEmptyEntries);
            else
                lines = inputText.Split('\n', StringSplitOptions.RemoveEmptyEntries);

            var ids = new List<int>();
            foreach(var line in lines)
            {
                if (int.TryParse(line, out int id))
                {
                    ids.Add(id);
                }
            }
            var found = allEmployees
                .Where(a => ids.Contains(a.EmployeeId))
                .Select(a => new PotentialPacker(a, PotentialPackerState.New));

            // Materialised, so the filter runs once and the PotentialPacker objects stay the same
            // across enumerations.
            return found.ToArray();
        }

        /// <summary>
        /// Sends a count correction from EmployeePunnetIssueWeek.Changed as its own event type: the
        /// stream hands a message only to consumers of the type it is sent as, and the local punnet
        /// issue store takes the opened, issued and closed events, not IYummyEvent.
        /// </summary>
        public static Task<ResultMessage> SendChangeAsync(IMessageStream stream, IEnvelope<IYummyEvent> env) => env switch
        {
            IEnvelope<PunnetBalanceOpenedEvent> e => stream.SendAsync(e),
            IEnvelope<PunnetsIssuedEvent> e => stream.SendAsync(e),
            IEnvelope<PunnetBalanceClosedEvent> e => stream.SendAsync(e),
            _ => stream.SendAsync(env)
        };
    }
}
