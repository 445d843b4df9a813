/*
 * Drives a WPF employee list page. It loads employees, last-worked dates, expiring visas,
 * contractors, employment bases, tax types, timesheet activities and tag numbers in parallel. The
 * list is filtered by a contractor and free search text, and selecting a row loads an edit view
 * model while ScreenMode switches between top, loading, detail, photo and config views. Events
 * from the edit view model are answered by sending commands over the mediator and patching the
 * matching summary row. Message holds short-lived status text that ShowMessageAsync clears after a
 * delay unless newer text has replaced it.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Data;
using Prism.Commands;
using Yummy.App;
using GalviVan.UI;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.Reporter;
using Yummy.Reporter.Employees;
using Yummy.Types;
using Yummy.WpfShell.Common;

namespace ZensaRix.People
{
    public class EmployeesViewModel : NavigationViewModelBase, IPeoplePage
    {
        /// <summary>
        /// Picks which panel the page shows; Employees_CurrentChanged, current_GoPhoto,
        /// photo_StateChanged, ExecuteShowConfig and config_Closed move between these values.
        /// </summary>
        public enum EmployeeScreenMode
        {
            TopState, DetailState, PhotoState, ConfigState, LoadingState
        }
        /// <summary>
        /// Builds only sample data: three copies of the same fixed employee and a pre-filled edit
        /// view model. It sets no list filter, no selection handler and no subscriptions, and
        /// leaves every query field unset.
        /// </summary>
        public EmployeesViewModel()
        {
            currentEmployee = new EmployeeEditViewModel();
            currentEmployee.LoadAsync(makeTestEmployee(), new List<Contractor>(), new List<EmploymentBasis>(), new List<TaxTableType>(),
                new List<Yummy.Work.TimesheetActivity>(), Array.Empty<Yummy.Work.TagNumber>());
            Message = "Loading...";
            Title = "Employees";
            employeeList = new ObservableCollection<EmployeeSummary>();
            employeeList.Add(makeTestEmployee());
            employeeList.Add(makeTestEmployee());
            employeeList.Add(makeTestEmployee());
            Employees = new ListCollectionView(employeeList);
        }
        /// <summary>
        /// Order matters here: Employees must exist before its CurrentChanged handler and filter
        /// are attached, and currentEmployee must exist before its events are subscribed.
        /// </summary>
        public EmployeesViewModel(IMessageStream mediator,
                                    IEmployeeClient employeeQuery,
                                    IEmployeeReportQuery reportQuery,
                                    Yummy.Payroll.IPayslipQuery payslipQuery,
                                    Yummy.Work.IActivityQuery activityQuery,
                                    IContractorQuery contractorQuery,
                                    GalviVan.Employees.BSBValidationQuery validationQuery,
                                    GalviVan.Work.TagNumberWebQuery tagNumberQuery,
                                    FarmAppSettings farmApp,
                                    Yummy.Logging.ILoggerFacade logger,
                                    bool isSuperUser)
        {
            this.mediator = mediator;
            this.employeeQuery = employeeQuery;
            this.reportQuery = reportQuery;
            this.payslipQuery = payslipQuery;
            this.activityQuery = activityQuery;
            this.contractorQuery = contractorQuery;
            this.tagNumberQuery = tagNumberQuery;
            // The local config is kept apart from farmApp because the settings page built in
            // ExecuteShowConfig needs it.
            localUserConfig = farmApp.LocalConfig;
            this.farmApp = farmApp;
            this.logger = logger;
            this.isSuperUser = isSuperUser;

            Title = "Employees";

            employeeList = new ObservableCollection<EmployeeSummary>();
            allEmployees = new List<EmployeeSummary>();
            lastWorkedList = new ObservableCollection<LastWorkedInfo>();
            visaInfoList = new ObservableCollection<WorkerVisaInfo>();
            Contractors = new ObservableCollection<Contractor>();

            SearchCommand = new DelegateCommand<string>(ExecuteSearch);
            ShowConfigCommand = new DelegateCommand(ExecuteShowConfig);

            LoadingVM = new LoadingViewModel();

            PowerVM = new People.Employees.PeoplePowerVM(mediator, employeeQuery, reportQuery, farmApp, logger);

            Employees = new ListCollectionView(employeeList);
            Employees.CurrentChanged += Employees_CurrentChanged;
            Employees.Filter = FindMatches;

            currentEmployee = new EmployeeEditViewModel(farmApp, employeeQuery, payslipQuery,
                mediator, validationQuery, isSuperUser);
            subscriptions = [
                currentEmployee.EmployeeSaved.Subscribe(current_Saved),
                currentEmployee.EmployeeDeactivated.Subscribe(current_Deactivated),
                currentEmployee.EmployeeActivated.Subscribe(current_Activated),

                currentEmployee.PhotoRequested.Subscribe(current_GoPhoto),
                currentEmployee.SecondVisaFormRequested.Subscribe(current_SecondVisaFormRequested),
                currentEmployee.MessageAnnounced.Subscribe(current_MessageAnnounced),
               currentEmployee.GenerateWorkDaysRequested.Subscribe(current_GenerateWorkDays),
               null,
           ];
            CurrentPhotoVM = new Employees.EmployeeImagePickerVM(mediator, employeeQuery);
            subscriptions[^1] = CurrentPhotoVM.StateChanged.Subscribe(photo_StateChanged);
        }

        public string Message
        {
            get => message;
            // GotMessage is derived from Message, so both notifications are raised on every set,
            // even when the value is unchanged.
            set
            {
                message = value;
                OnPropertyChanged("Message");
                OnPropertyChanged("GotMessage");
            }
        }

        public EmployeeEditViewModel CurrentEmployee => currentEmployee;
        public Employees.EmployeeImagePickerVM CurrentPhotoVM { get; private set; }
        public ListCollectionView Employees { get; private set; }
        public ObservableCollection<Contractor> Contractors { get; private set; }
        /// <summary>
        /// Setting a contractor drops the current selection before re-running FindMatches, so a row
        /// hidden by the new filter is never left selected. LoadContractors sets this to the "All"
        /// entry after each load, which also resets the selection.
        /// </summary>
        public Contractor ContractorToSearch
        {
            get => contractorToSearch;
            set
            {
                contractorToSearch = value;
                OnPropertyChanged("ContractorToSearch");
                Clear();
                Employees.Refresh();
            }
        }
        /// <summary>
        /// Each keystroke that changes the text clears the selection and re-filters the whole view
        /// through FindMatches.
        /// </summary>
        public string SearchText
        {
            get => searchText;
            set
            {
                searchText = value;
                OnPropertyChanged("SearchText");
                Clear();
                Employees.Refresh();
            }
        }
        public bool GotMessage => !string.IsNullOrEmpty(Message);
        public LoadingViewModel LoadingVM { get; set; }
        public CommonViews.SettingsHolderVM PageSettingsVM { get; private set; }
        public People.Employees.PeoplePowerVM PowerVM { get; private set; }
        /// <summary>
        /// Notifies only on a real change, so reassigning the same state (as current_GoPhoto and
        /// Employees_CurrentChanged can do) raises nothing.
        /// </summary>
        public EmployeeScreenMode ScreenMode
        {
            get => screenMode;
            set {
                if (screenMode != value) {
                    screenMode = value;
                    RaisePropertyChanged("ScreenMode");
                }
            }
        }
        public DelegateCommand<string> SearchCommand { get; private set; }
        public DelegateCommand ShowConfigCommand { get; private set; }

        /// <summary>
        /// Fetches the full employee list again on every search and picks a subset by a
        /// case-insensitive keyword. Unknown keywords keep everyone. The contractor and text filter
        /// in FindMatches still applies on top after the Refresh. The last-worked and visa lists
        /// come from the last LoadLists run, so the date-based keywords see an empty set before any
        /// load.
        /// </summary>
        private async void ExecuteSearch(string arg)
        {
            employeeList.Clear();
            allEmployees.Clear();
            allEmployees.AddRange(await employeeQuery.GetAllAsync());
            IEnumerable<EmployeeSummary> results;
            switch (arg.ToLower()) {
                case "active":
                    results = allEmployees.Where(a => a.IsActive);
                    break;
                case "active3m":
                    // Example: an employee last worked 100 days ago is excluded here but kept by
                    // "active12m".
                    results = queryActiveSince(allEmployees, lastWorkedList, DateTime.Today.AddMonths(-3));
                    break;
                case "active12m":
                    results = queryActiveSince(allEmployees, lastWorkedList, DateTime.Today.AddMonths(-12));
                    break;
                case "expiring":
                    results = queryVisaExpiring(allEmployees, lastWorkedList, visaInfoList);
                    break;
                case "deactivate":
                    results = queryCandidatesForDeactivation(allEmployees, lastWorkedList);
                    break;
                default:
                    results = allEmployees;
                    break;
            }
            // The LINQ results are lazy and are evaluated here, newest employee id first, to match
            // the order LoadLists uses.
            foreach (EmployeeSummary s in results.OrderByDescending(a => a.EmployeeId)) {
                employeeList.Add(s);
            }
            Employees.MoveCurrentTo(null);
            currentEmployee.Clear();
            Employees.Refresh();
            // The power view model always receives exactly the rows this search produced.
            PowerVM.LoadEmployees(employeeList);
        }

        /// <summary>
        /// The settings holder is built once and reused. Its Closed subscription is made only on
        /// first creation, so reopening does not add another config_Closed handler.
        /// </summary>
        private void ExecuteShowConfig()
        {
            if (PageSettingsVM == null)
            {
                PageSettingsVM = new ZensaRix.CommonViews.SettingsHolderVM(
                    new EmployeeCardPrintOptionsVM(true, true, true), localUserConfig);
                PageSettingsVM.Closed.Subscribe(config_Closed);
            }
            PageSettingsVM.OnNavigatedTo();
            ScreenMode = EmployeeScreenMode.ConfigState;
        }

        /// <summary>
        /// Keeps employees with a last-worked date strictly after since; those with no last-worked
        /// record are dropped. The id sequence is lazy, so it is re-scanned for every employee
        /// tested.
        /// </summary>
        private static IEnumerable<EmployeeSummary> queryActiveSince(IEnumerable<EmployeeSummary> all, IEnumerable<LastWorkedInfo> lastWorked,
            DateTime since)
        {
            IEnumerable<int> last3m = lastWorked.Where(a => a.LastWorked > since).Select(a => a.EmployeeId);
            return all.Where(a => last3m.Contains(a.EmployeeId));
        }

        /// <summary>
        /// Keeps active employees whose visa has fewer than 21 days left (20 qualifies, 21 does
        /// not) and who worked within the last 14 days, counted strictly after today minus 14.
        /// </summary>
        private static IEnumerable<EmployeeSummary> queryVisaExpiring(IEnumerable<EmployeeSummary> all, IEnumerable<LastWorkedInfo> lastWorked,
            IEnumerable<WorkerVisaInfo> visas)
        {
            var since = DateTime.Today.AddDays(-14);
            IEnumerable<int> recent = lastWorked.Where(a => a.LastWorked > since).Select(a => a.EmployeeId);
            IEnumerable<int> expiring = visas.Where(a => a.DaysToExpiry < 21).Select(a => a.EmployeeId);
            return all.Where(a => a.IsActive && expiring.Contains(a.EmployeeId) && recent.Contains(a.EmployeeId));
        }
        /// <summary>
        /// Keeps active employees with no work strictly after today minus 10 days. An active
        /// employee with no last-worked record at all is therefore always a candidate.
        /// </summary>
        private static IEnumerable<EmployeeSummary> queryCandidatesForDeactivation(IEnumerable<EmployeeSummary> all, IEnumerable<LastWorkedInfo> lastWorked)
        {
            var since = DateTime.Today.AddDays(-10);
            IEnumerable<int> recent = lastWorked.Where(a => a.LastWorked > (since)).Select(a => a.EmployeeId);
            return all.Where(a => a.IsActive && !recent.Contains(a.EmployeeId));
        }

        /// <summary>
        /// Clears the selection first so no stale employee stays in the editor while the lists are
        /// replaced, then notifies that CurrentEmployee changed.
        /// </summary>
        public async Task LoadAsync()
        {
            Employees.MoveCurrentTo(null);
            await LoadLists();
            raise();
        }

        /// <summary>
        /// With the default reload of true this always reloads; the empty-list check only matters
        /// when false is passed.
        /// </summary>
        private async Task LoadLists(bool reload = true)
        {
            if (reload || employeeList.Count == 0) {
                Message = "Loading employees...";
                employeeList.Clear();
                lastWorkedList.Clear();
                visaInfoList.Clear();
                // All queries start before any is awaited so they run concurrently. The tag query
                // is left out of the WhenAll array and is awaited at the end instead.
                var empTask = employeeQuery.GetAllAsync();
                Task<bool> contTask = LoadContractors();
                Task<bool> classTask = LoadEmploymentClassifications();
                var workedTask = employeeQuery.GetLastWorkedInfoAllAsync();
                var visaTask = employeeQuery.GetExpiringVisasAsync();
                var taxTask = employeeQuery.GetTaxTypesAsync();
                var actTask = activityQuery.GetAllAsync();
                var tagTask = tagNumberQuery.PullAllAsync();
                Task[] tasks = [empTask, contTask, classTask, workedTask, taxTask, actTask, visaTask];
                // The contractor and classification loaders catch their own errors and return
                // false. An exception from any other task in the array propagates out of this
                // await.
                await Task.WhenAll(tasks);
                IEnumerable<EmployeeSummary> employees = await empTask;
                ResultMessage<IEnumerable<LastWorkedInfo>> workResult = await workedTask;
                if (!workResult.Success) {
                    ShowMessageAsync("Failed to load employee work activity", 5000);
                }
                else {
                    foreach (LastWorkedInfo last in workResult.Result) {
                        lastWorkedList.Add(last);
                    }
                }
                var visaTaskValue = await visaTask;
                if (!visaTaskValue.Success) {
                    ShowMessageAsync("Failed to load visa info. " + visaTaskValue.Message, 5000);
                }
                else {
                    foreach (var last in visaTaskValue.Result) {
                        visaInfoList.Add(last);
                    }
                }

                foreach (EmployeeSummary s in employees.OrderByDescending(a => a.EmployeeId)) {
                    employeeList.Add(s);
                }
                // The exports work on the loaded list, as after a search.
                PowerVM.LoadEmployees(employeeList);

                Message = null;
                // If contractors or classifications failed, the method returns here. Tax types,
                // activities and tags then keep whatever an earlier load left in them.
                if (!await contTask || !await classTask) {
                    await ShowMessageAsync("Could not load contractors", 5000);
                    return;
                }
                ResultMessage<IEnumerable<TaxTableType>> taxResult = await taxTask;
                if (taxResult.SuccessWithValue) {
                    taxTypesList.Clear();
                    foreach (TaxTableType type in taxResult.Result) {
                        taxTypesList.Add(type);
                    }
                }
                else {
                    await ShowMessageAsync("Could not load tax types", 5000);
                }
                activityList.Clear();
                foreach (Yummy.Work.TimesheetActivity act in await actTask) {
                    activityList.Add(act);
                }
                tagList.Clear();
                foreach (Yummy.Work.TagNumber number in (await tagTask).Result) {
                    tagList.Add(number);
                }

            }
        }

        /// <summary>
        /// Rebuilds Contractors with the "All" sentinel first and the rest sorted by contact name.
        /// Any exception, including one from the query, yields false instead of propagating.
        /// </summary>
        private async Task<bool> LoadContractors()
        {
            try {
                var q = (await contractorQuery.GetAllAsync()).OrderBy(a => a.ContactName);
                Contractors.Clear();
                Contractors.Add(allContractors);
                foreach (Contractor person in q) {
                    Contractors.Add(person);
                }
                // Assigning through the property clears the selection and refreshes the filter, so
                // a contractor filter from before the reload is reset to everyone.
                ContractorToSearch = allContractors;
                return true;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// Replaces the employment bases passed to the edit view model; any exception yields false,
        /// which LoadLists reports as a contractor load failure.
        /// </summary>
        private async Task<bool> LoadEmploymentClassifications()
        {
            try {
                var q = await employeeQuery.GetEmploymentBasesAsync();
                employmentBasisList.Clear();
                foreach (EmploymentBasis worklist in q) {
                    employmentBasisList.Add(worklist);
                }
                return true;
            }
            catch {
                return false;
            }
        }
        /// <summary>
        /// Used by the search setters and by external callers. It deselects the row, empties the
        /// editor and raises CurrentEmployee.
        /// </summary>
        public void Clear()
        {
            Employees.MoveCurrentTo(null);
            currentEmployee.Clear();
            raise();
        }
        private void raise()
        {
            OnPropertyChanged("CurrentEmployee");
        }

        /// <summary>
        /// Sends the update with a fresh Guid. On success it broadcasts the new summary (its result
        /// is not checked) and patches the row with the same id, whether or not that row is
        /// selected. "Saving..." stays visible during the send and for three seconds after success.
        /// </summary>
        private async void current_Saved(OrgEmployeeDto employeeObject)
        {
            var msg = new UpdateEmployeeDtoCommand(Guid.NewGuid(), employeeObject);
            Message = "Saving...";
            var t = await mediator.SendAsync(msg);
            if (t.Success) {
                var s = employeeObject.ToSummary();
                var notify = new NotifySummaryChangedOperation(Guid.NewGuid(), s);
                await mediator.SendAsync(notify);
                employeeList.FirstOrDefault(a => a.EmployeeId == employeeObject.EmployeeId)?.Apply(msg);
                await Task.Delay(3000);
                Message = null;
            }
            else {
                await ShowMessageAsync("Request failed, try again", 5000);
            }
        }

        /// <summary>
        /// On success the accepted command is applied to whichever row is selected when the send
        /// completes, not to a row looked up by employeeId.
        /// </summary>
        private async void current_Deactivated(int employeeId)
        {
            var msg = new DeactivateEmployeeCommand(Guid.NewGuid(), employeeId, "Deactivate command");
            Message = "Deactivating...";
            var t = await mediator.SendAsync(msg);
            if (t.Success) {
                if (Employees.CurrentItem is EmployeeSummary s) {
                    s.Apply(msg.Accept());
                }
                await ShowMessageAsync("Deactivated", 5000);
            }
            else {
                await ShowMessageAsync("Deactivation failed, check your connection", 5000);
            }
        }

        /// <summary>
        /// Applies the activation to the selected row and reports "Activated" only when the send
        /// succeeded.
        /// </summary>
        private async void current_Activated(int employeeId)
        {
            var msg = new EmployeeActivatedEvent(Guid.NewGuid(), employeeId);
            Message = "Activating...";
            var t = await mediator.SendAsync(msg);
            if (t.Success) {
                if (Employees.CurrentItem is EmployeeSummary s) {
                    s.Apply(msg);
                }
                await ShowMessageAsync("Activated", 5000);
            }
            else {
                await ShowMessageAsync("Activation failed, check your connection", 5000);
            }
        }
        /// <summary>
        /// A true flag means a brief 300 ms notice; false keeps the text for 5 seconds.
        /// </summary>
        private void current_MessageAnnounced(ValueTuple<string, bool> msg)
        {
            ShowMessageAsync(msg.Item1, msg.Item2 ? 300 : 5000);
        }
        /// <summary>
        /// Item1 is the employee id. When Item3 is false, Item2 chooses between a blank template
        /// and a form filled from the employee and their work summary. The reporter is created
        /// before the two server fetches, which then run in parallel.
        /// </summary>
        private async void current_SecondVisaFormRequested(ValueTuple<int, bool, bool> request)
        {
            EmployeesReporter reporter = await EmployeesReporter.Create(farmApp.OutputFolder, logger);
            var employeeTask = employeeQuery.GetEmployeeDto(request.Item1);
            var summaryTask = employeeQuery.GetSecondVisaWorkSummary(request.Item1);
            Task[] tasks = [employeeTask, summaryTask];
            await Task.WhenAll(tasks);
            OrgEmployeeDto? emOpt = await employeeTask;
            SecondVisaWorkSummary? summary = await summaryTask;
            if (emOpt == null) {
                await ShowMessageAsync("Employee info could not be returned from the server", 5000);
                return;
            }
            if (summary == null) {
                await ShowMessageAsync("Employee work summary could not be returned from the server", 5000);
                return;
            }
            OrgEmployeeDto employee = emOpt;
            if (request.Item3) {
                if (request.Item2) {
                }
            }
            else {
                if (request.Item2) {
                    ShowMessageAsync("Template was successfully saved to "
                        + await reporter.GenerateBlankSecondVisaForm(), 5000);
                }
                else {
                    // The collection expression passes a snapshot array of Contractors, which
                    // includes the "All" sentinel.
                    string filestr = await reporter.GenerateSecondVisaForm(employee, [.. Contractors], summary);
                    ShowMessageAsync("Report was successfully saved to " + filestr, 5000);
                    try {
                        // UseShellExecute opens the saved file with the handler the OS associates
                        // with its type; a failure here is only shown as a message.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filestr) { UseShellExecute = true });
                    }
                    catch (Exception ex) {
                        ShowMessageAsync(ex.Message, 5000);
                    }
                }
            }
        }
        /// <summary>
        /// Fetches the employee's work days, writes them with WorkDaysRaw and opens the file. A
        /// failed or null result stops before any file is written.
        /// </summary>
        private async void current_GenerateWorkDays(int employeeId)
        {
            EmployeesReporter reporter = await EmployeesReporter.Create(farmApp.OutputFolder, logger);
            var summaryTask = employeeQuery.GetWorkDaysAsync(employeeId);
            var summaryTaskValue = await summaryTask;
            if (summaryTaskValue.FailedOrNull) {
                await ShowMessageAsync("Employee info could not be returned from the server", 5000);
                return;
            }
            IEnumerable<EmployeeWorkDay> days = summaryTaskValue.Result;
            string filestr = await reporter.WorkDaysRaw(days);
            ShowMessageAsync("Report was successfully saved to " + filestr, 5000);
            try {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filestr) { UseShellExecute = true });
            }
            catch (Exception ex) {
                ShowMessageAsync(ex.Message, 5000);
            }
        }

        /// <summary>
        /// Filter for the Employees view; rows that are not EmployeeSummary are hidden. With a
        /// specific contractor chosen, a row passes if either its ContractorId or its RecruiterId
        /// equals that contractor's Id. The "All" sentinel is compared by reference.
        /// </summary>
        private bool FindMatches(object summary)
        {
            var s = summary as EmployeeSummary;
            if (s == null) {
                return false;
            }
            if (ContractorToSearch != null && ContractorToSearch != allContractors && s.ContractorId != ContractorToSearch.Id) {
                if (s.RecruiterId != ContractorToSearch.Id) {
                    return false;
                }
            }
            if (string.IsNullOrEmpty(SearchText)) {
                return true;
            }
            // Text containing any letter is matched against names; text with no letters is treated
            // as an employee id.
            if (SearchText.Any(a => char.IsLetter(a))) {
                var components = SearchText.Split(' ');
                components = components.Where(a => !string.IsNullOrEmpty(a)).ToArray();
                // A single word must be a case-insensitive prefix of the first name, last name or
                // known-as name, so "jo" matches "John" but not "Bojo".
                if (components.Length == 1) {
                    foreach (var c in components) {
                        if (s.FirstName != null && s.FirstName.ToLower().StartsWith(c.ToLower(), StringComparison.Ordinal)) {
                            return true;
                        }
                        if (s.LastName != null && s.LastName.ToLower().StartsWith(c.ToLower(), StringComparison.Ordinal)) {
                            return true;
                        }
                        if (s.KnownAs != null && s.KnownAs.ToLower().StartsWith(c.ToLower(), StringComparison.Ordinal)) {
                            return true;
                        }
                    }
                }
                else {
                    // Each word scores one hit per name that contains it, and the row passes when
                    // total hits reach the word count. Example: "jo sm" on John Smith scores 1+1=2
                    // and passes. "an xyz" on first name Ann, last name Hanna also scores 2 and
                    // passes, because one word hit two names.
                    int matches = 0;
                    foreach (var c in components) {
                        if (s.FirstName != null && s.FirstName.ToLower().Contains(c.ToLower())) {
                            matches++;
                        }
                        if (s.LastName != null && s.LastName.ToLower().Contains(c.ToLower())) {
                            matches++;
                        }
                        if (s.KnownAs != null && s.KnownAs.ToLower().Contains(c.ToLower())) {
                            matches++;
                        }
                    }
                    if (matches >= components.Length) {
                        return true;
                    }
                    return false;
                }
                return false;
            }
            else {
                // Substring match on the id digits, so "12" matches both 112 and 1203. Text with
                // spaces, such as "12 ", matches nothing.
                if (s.EmployeeId.ToString().Contains(SearchText)) {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Clears the text after the delay only if it is still the same string. A newer message
        /// therefore survives, but the same text shown again by an overlapping call is cleared by
        /// the earlier timer.
        /// </summary>
        private async Task ShowMessageAsync(string message, int msdelay = 5000)
        {
            Message = message;
            await Task.Delay(msdelay);
            if (message == Message) {
                Message = null;
            }
        }

        public override void OnNavigatedFrom()
        {
            base.OnNavigatedFrom();
        }

        /// <summary>
        /// Remembers the most recent selection so Employees_CurrentChanged can drop loads for rows
        /// the user has already moved past.
        /// </summary>
        private EmployeeSummary? toProcess;

        /// <summary>
        /// Debounces selection changes. Each change records its row, waits 50 ms and gives up if
        /// another row was selected meanwhile, so scrolling quickly through the list loads only the
        /// row it stops on. It is also called directly from photo_StateChanged to reload details.
        /// </summary>
        private async void Employees_CurrentChanged(object sender, EventArgs e)
        {
            object cItem = Employees.CurrentItem;
            if (cItem is EmployeeSummary employee) {
                toProcess = employee;
                await Task.Delay(50);
                if (toProcess != employee) {
                    return;
                }
                // While the photo panel is open, a new selection loads that employee's photos and
                // stays in photo mode instead of opening the editor.
                if (screenMode == EmployeeScreenMode.PhotoState) {
                    await CurrentPhotoVM.LoadAsync(employee);
                    ScreenMode = EmployeeScreenMode.PhotoState;
                }
                else {
                    ScreenMode = EmployeeScreenMode.LoadingState;
                    // The "All" sentinel is filtered out so the editor only offers real
                    // contractors.
                    await currentEmployee.LoadAsync(employee, Contractors.Where(a => a != allContractors),
                        employmentBasisList, taxTypesList, activityList, tagList);
                    ScreenMode = EmployeeScreenMode.DetailState;
                }
            }
            else {
                if (CurrentEmployee != null) {
                    currentEmployee.Clear();
                }
                ScreenMode = EmployeeScreenMode.TopState;
            }
            OnPropertyChanged("CurrentEmployee");
        }

        /// <summary>
        /// Acts on the selected row; the employeeId argument is not read. With no selection it only
        /// flashes the loading message.
        /// </summary>
        private async void current_GoPhoto(int employeeId)
        {
            Message = "Loading employee pics...";
            if (Employees.CurrentItem is EmployeeSummary current) {
                ScreenMode = EmployeeScreenMode.LoadingState;
                CurrentPhotoVM.OnNavigatedTo();
                await CurrentPhotoVM.LoadAsync(current);
                ScreenMode = EmployeeScreenMode.PhotoState;

            }
            Message = null;
        }

        /// <summary>
        /// Only the Done state matters. Setting LoadingState before re-running
        /// Employees_CurrentChanged steers it away from the photo branch, so the selected
        /// employee's details are reloaded and the screen ends in DetailState.
        /// </summary>
        private async void photo_StateChanged(ScreenStates photoState)
        {
            if (photoState != ScreenStates.Done) return;
            if (Employees.CurrentItem is EmployeeSummary current) {
                ScreenMode = EmployeeScreenMode.LoadingState;
                CurrentPhotoVM.OnNavigatedFrom();
                Employees_CurrentChanged(this, EventArgs.Empty);                
            }
            else {
                ScreenMode = EmployeeScreenMode.TopState;
            }
        }

        /// <summary>
        /// The ok flag is ignored; the page returns to the detail view when a row is selected and
        /// to the top view otherwise.
        /// </summary>
        private void config_Closed(bool ok)
        {
            PageSettingsVM.OnNavigatedFrom();
            ScreenMode = Employees.CurrentItem == null ? EmployeeScreenMode.TopState : EmployeeScreenMode.DetailState;
        }
        /// <summary>
        /// Fixed sample used only by the parameterless constructor.
        /// </summary>
        private EmployeeSummary makeTestEmployee()
        {
            var emp = new EmployeeSummary(1, "Singha", "Chang", "Beer", true, 2, 3, 9999999L);
            return emp;
        }

        private readonly IMessageStream mediator;
        private readonly IEmployeeQuery employeeQuery;
        private readonly IEmployeeReportQuery reportQuery;
        private readonly Yummy.Payroll.IPayslipQuery payslipQuery;
        private readonly Yummy.Work.IActivityQuery activityQuery;
        private readonly IContractorQuery contractorQuery;
        private readonly GalviVan.Work.TagNumberWebQuery tagNumberQuery;
        //The user's context
        private readonly IAppConfig localUserConfig;
        private readonly Yummy.Logging.ILoggerFacade logger;
        //The app that is running
        private readonly FarmAppSettings farmApp;
        public readonly bool isSuperUser;
        /// <summary>
        /// Scratch list refilled by each ExecuteSearch before filtering. employeeList is the set
        /// actually shown and bound through Employees.
        /// </summary>
        private readonly List<EmployeeSummary> allEmployees;
        private readonly ObservableCollection<EmployeeSummary> employeeList;

        private readonly ObservableCollection<EmploymentBasis> employmentBasisList = new ObservableCollection<EmploymentBasis>();
        private readonly ObservableCollection<TaxTableType> taxTypesList = new ObservableCollection<TaxTableType>();
        private readonly ObservableCollection<Yummy.Work.TimesheetActivity> activityList = new ObservableCollection<Yummy.Work.TimesheetActivity>();
        private readonly ObservableCollection<Yummy.Work.TagNumber> tagList = new ObservableCollection<Yummy.Work.TagNumber>();

        /// <summary>
        /// Filled only by LoadLists and read by the search keywords that depend on last-worked
        /// dates and visa expiry.
        /// </summary>
        private readonly ObservableCollection<LastWorkedInfo> lastWorkedList;
        private readonly ObservableCollection<WorkerVisaInfo> visaInfoList;

        /// <summary>
        /// Holds the seven edit view model subscriptions plus the photo picker one.
        /// </summary>
        private IDisposable[] subscriptions;

        /// <summary>
        /// Sentinel meaning "no contractor filter". It is recognised by reference and has an id of
        /// -1 so it cannot equal a real contractor's id in the filter.
        /// </summary>
        private Contractor allContractors = Contractor.CreateEmpty(-1, "All");

        private string message;
        public EmployeeEditViewModel currentEmployee;
        private Contractor contractorToSearch;
        private string searchText;
        private EmployeeScreenMode screenMode;
    }
}
