/*
 * Drives the Single Touch Payroll page, one pay week at a time. The first navigation builds the
 * STP service and the list of STP-enabled, unarchived employers, then loads the week; until a
 * service exists, loading and creating stay off. Load, previous and next week, and load-finals all
 * funnel into showEvents, which replaces the listed PayEventVMs and wires their message, export
 * and details streams to this page. Creating a pay event or a year-end final reads payslips or
 * payment summaries for the chosen employer, hands them to the service, then reloads the matching
 * list. IsWorking brackets each server call and re-evaluates every command through raise.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using Prism.Commands;
using GalviVan.Payroll;
using GalviVan.UI;
using Yummy.App;
using Yummy.Central;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.Logging;
using Yummy.Payroll;
using Yummy.Reporter.Payroll;
using Yummy.Types;
using ZensaRix.Payroll.Stp;

namespace ZensaRix.Payroll
{
    /// <summary>
    /// Single Touch Payroll page: the STP pay events of one pay week, one PayEventVM each, and a new
    /// pay event made from an STP-enabled employer's payslips of that week. Sending and polling run
    /// through Stp2Service, created when the page is first opened.
    /// </summary>
    public class SingleTouchViewModel : NavigationViewModelBase
    {
        /// <summary>Local config key: true sends to the SingleTouch sandbox instead of live.</summary>
        public const string StpTestingModeKey = "StpTestingMode";

        private readonly FarmAppSettings farmApp;
        private readonly IMessageStream messageStream;
        private readonly IContractorQuery contractorQuery;
        private readonly IEmployeeClient employeeQuery;
        private readonly IPayrunQuery payrunQuery;
        private readonly IPayslipQuery payslipQuery;
        private readonly ILoggerFacade logger;
        private readonly IOrgConfigQuery orgConfigQuery;
        private readonly PaygWebQuery paygQuery;
        /// <summary>
        /// Backing list of Employers, filled once in OnNavigatedTo. Its current item is the
        /// employer that Create and CreateFinal use.
        /// </summary>
        private readonly ObservableCollection<Contractor> employers = new ObservableCollection<Contractor>();
        /// <summary>
        /// Holds one subscription per listed event per stream; showEvents disposes them before
        /// rebuilding the list.
        /// </summary>
        private readonly List<IDisposable> subscriptions = new List<IDisposable>();
        /// <summary>
        /// Null until OnNavigatedTo builds it; commands that need it check for null, and raise
        /// re-evaluates them.
        /// </summary>
        private IStpService stpService;

        public SingleTouchViewModel(FarmAppSettings farmApp, IMessageStream messageStream, IContractorQuery contractorQuery,
                                    IEmployeeClient employeeQuery, IPayrunQuery payrunQuery, IPayslipQuery payslipQuery,
                                    ILoggerFacade logger, IOrgConfigQuery orgConfigQuery, PaygWebQuery paygQuery)
        {
            Title = "Single Touch";
            this.farmApp = farmApp;
            this.messageStream = messageStream;
            this.contractorQuery = contractorQuery;
            this.employeeQuery = employeeQuery;
            this.payrunQuery = payrunQuery;
            this.payslipQuery = payslipQuery;
            this.logger = logger;
            this.orgConfigQuery = orgConfigQuery;
            this.paygQuery = paygQuery;
            Employers = new ListCollectionView(employers);
            // Starts on the week before the one containing today.
            Week = YummyWeek.FromDate(DateTime.Today).GetLastWeek();
            LoadCommand = new DelegateCommand(ExecuteLoad, () => !IsWorking);
            // Changes the week and reloads. These commands are off while working, so the week
            // can't move mid-load.
            PreviousWeekCommand = new DelegateCommand(() => { Week = Week.GetLastWeek(); ExecuteLoad(); }, () => !IsWorking);
            NextWeekCommand = new DelegateCommand(() => { Week = Week.GetNextWeek(); ExecuteLoad(); }, () => !IsWorking);
            // stpService is a plain field, so these enable only after raise runs once it is set.
            CreateCommand = new DelegateCommand(ExecuteCreate, () => !IsWorking && stpService != null);
            LoadFinalsCommand = new DelegateCommand(ExecuteLoadFinals, () => !IsWorking && stpService != null);
            CreateFinalCommand = new DelegateCommand(ExecuteCreateFinal, () => !IsWorking && stpService != null);
            // Async lambda: the command returns at the first await, and the message arrives later.
            // IsWorking is not set here.
            SignInCommand = new DelegateCommand(async () => Message = (await stpService.SignInAsync()).Message, () => stpService != null);
            SignOutCommand = new DelegateCommand(async () => Message = (await stpService.SignOutAsync()).Message, () => stpService != null);
        }

        public ObservableCollection<PayEventVM> PayEvents { get; } = new ObservableCollection<PayEventVM>();
        public ListCollectionView Employers { get; }
        public DelegateCommand LoadCommand { get; }
        public DelegateCommand PreviousWeekCommand { get; }
        public DelegateCommand NextWeekCommand { get; }
        public DelegateCommand CreateCommand { get; }
        public DelegateCommand LoadFinalsCommand { get; }
        public DelegateCommand CreateFinalCommand { get; }
        public DelegateCommand SignInCommand { get; }
        public DelegateCommand SignOutCommand { get; }

        private YummyWeek week;
        /// <summary>
        /// FinancialYear is derived from Week, so it is announced along with it.
        /// </summary>
        public YummyWeek Week { get => week; private set { week = value; RaisePropertyChanged(); RaisePropertyChanged(nameof(FinancialYear)); } }

        /// <summary>The financial year of the shown week, the year that finals are made and listed for.</summary>
        public YummyFinYear FinancialYear => YummyFinYear.CreateFrom(Week.Date);

        private PayEventVM details;
        /// <summary>The pay event whose Details button was pressed last.</summary>
        public PayEventVM Details { get => details; private set { details = value; RaisePropertyChanged(); } }

        private string message;
        public string Message { get => message; set { message = value; RaisePropertyChanged(); } }

        private bool isWorking;
        public bool IsWorking
        {
            get => isWorking;
            private set { isWorking = value; RaisePropertyChanged(); raise(); }
        }

        public override async void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            // The service and employer list are built once; later visits return here without
            // reloading.
            if (stpService != null)
                return;
            try
            {
                var settings = await farmApp.AppSettingsQuery.GetFMSSettings();
                // The embedded-browser and testing flags default to false when the setting or key
                // is missing.
                stpService = new Stp2Service(messageStream, farmApp.Org, farmApp.YummyUser?.Username, farmApp.StationName, farmApp.AppDataFolder,
                                             settings.Result?.UseEmbeddedBrowserStp ?? false,
                                             farmApp.LocalConfig.GetBoolean(StpTestingModeKey) ?? false);
                // Only STP-enabled, unarchived employers, sorted by name; the first becomes
                // current so Create has a default.
                foreach (var c in (await contractorQuery.GetAllAsync()).Where(c => c.StpEnabled && !c.Archived).OrderBy(c => c.ContractorName))
                    employers.Add(c);
                Employers.MoveCurrentToFirst();
            }
            catch (Exception ex)
            {
                // A failure before the service is assigned leaves it null, so the ExecuteLoad
                // below returns at once. A failure in the employer fetch leaves a service but an
                // empty list.
                logger?.Log(ex.Message, Category.Exception);
                Message = ex.Message;
            }
            // Commands that test stpService enable only from this point.
            raise();
            ExecuteLoad();
        }

        /// <summary>
        /// Lists the week's pay events.
        /// </summary>
        private async void ExecuteLoad()
        {
            // Guards the call at the end of OnNavigatedTo when setup failed.
            if (stpService == null)
                return;
            IsWorking = true;
            try
            {
                await showEvents(await payrunQuery.GetStpHistoryAsync(Week), false);
                Message = $"{PayEvents.Count} pay events for the week of {Week.Date:d}";
            }
            catch (Exception ex)
            {
                logger?.Log(ex.Message, Category.Exception);
                Message = ex.Message;
            }
            // Reached on success and failure alike, so the commands always re-enable.
            IsWorking = false;
        }

        /// <summary>
        /// Lists the year-end final events of the shown week's financial year.
        /// </summary>
        private async void ExecuteLoadFinals()
        {
            IsWorking = true;
            try
            {
                // Finals are fetched by the year in which the financial year ends.
                await showEvents(await payrunQuery.GetStpFinalsAsync(FinancialYear.EndDate.Year), true);
                Message = $"{PayEvents.Count} final events for {FinancialYear}";
            }
            catch (Exception ex)
            {
                logger?.Log(ex.Message, Category.Exception);
                Message = ex.Message;
            }
            IsWorking = false;
        }

        /// <summary>
        /// Individual update events (see StpHistory.IsIndividual) are handed to the pay event of
        /// their employer; every other event, whole updates and finals included, is listed. In the
        /// week's list the newest event of each employer is marked most recent. A final event
        /// learns whether its employer has reported this financial year, which Send requires.
        /// </summary>
        private async Task showEvents(IEnumerable<StpHistory> found, bool finals)
        {
            // Old event view models are unsubscribed and disposed first, so they stop pushing
            // messages or details into this page.
            foreach (var s in subscriptions) s.Dispose();
            subscriptions.Clear();
            foreach (var p in PayEvents) p.Dispose();
            PayEvents.Clear();
            Details = null;
            var histories = found.ToList();
            // Individual updates are left out of the grouping, so they appear only through an
            // employer that has another event in this result. An employer with nothing but
            // individual updates shows no rows.
            foreach (var group in histories.Where(h => !(h.IsUpdate && h.IsIndividual())).GroupBy(h => h.ContractorId))
            {
                // The employer is fetched once per group and shared by that group's events and
                // exports.
                var employer = await contractorQuery.GetAsync(group.Key);
                var updates = histories.Where(h => h.IsUpdate && h.IsIndividual() && h.ContractorId == group.Key).ToList();
                // Example: events on a Monday and a Wednesday mark Wednesday's as most recent.
                // When dates are equal, the later one in input order wins, because OrderBy is
                // stable.
                var newest = group.OrderBy(h => h.EventDate).Last();
                foreach (var stp in group.OrderBy(h => h.EventDate))
                {
                    // In the finals list no event is marked most recent.
                    var vm = new PayEventVM(stp, updates, stpService, employeeQuery, payslipQuery, paygQuery, employer, finals, !finals && stp == newest);
                    if (stp.IsEOFYFinal)
                    {
                        // The year comes from the event's payment date, not the shown week; a
                        // failed query counts as not submitted.
                        var submitted = await payrunQuery.HasSubmittedThisFY(YummyFinYear.CreateFrom(stp.PaymentDate).EndDate.Year, stp.ContractorId);
                        vm.HasSubmittedThisFY = submitted.Success && submitted.Result;
                    }
                    // Each stream's subscription is kept so the next rebuild can dispose it.
                    subscriptions.Add(vm.MessageReceived.Subscribe(m => Message = m));
                    subscriptions.Add(vm.ExportRequested.Subscribe(e => exportPayEvent(employer, e)));
                    subscriptions.Add(vm.DetailsRequested.Subscribe(e => Details = e));
                    PayEvents.Add(vm);
                }
            }
        }

        /// <summary>
        /// Writes the pay event's payload as a spreadsheet (StpReporter) and opens it.
        /// </summary>
        private async void exportPayEvent(Contractor employer, PayEventVM payEvent)
        {
            try
            {
                // The spreadsheet is written under the app's output folder.
                var reporter = await StpReporter.Create(farmApp.OutputFolder, logger);
                var file = await reporter.StpSpreadsheet(employer, payEvent.PayEvent);
                // A null file means the pay event has no payload.
                if (file == null)
                {
                    Message = "This pay event has no payload to export";
                    return;
                }
                Message = $"Exported {file}";
                var info = new System.Diagnostics.ProcessStartInfo(file);
                // Shell execute opens the file in whatever program the system links to its type.
                info.UseShellExecute = true;
                System.Diagnostics.Process.Start(info);
            }
            catch (Exception ex)
            {
                logger?.Log(ex.Message, Category.Exception);
                Message = ex.Message;
            }
        }

        /// <summary>
        /// Makes the year-end final event of the chosen employer from its payment summaries of the
        /// shown week's financial year, then lists that year's finals.
        /// </summary>
        private async void ExecuteCreateFinal()
        {
            if (Employers.CurrentItem is not Contractor employer)
            {
                Message = "Choose an employer first";
                return;
            }
            IsWorking = true;
            try
            {
                var fy = FinancialYear;
                // Summaries are read over the whole financial year, from StartDate to EndDate, not
                // just the shown week.
                var paygs = await paygQuery.GetYtdForContractorAsync(fy.StartDate, fy.EndDate, employer.Id);
                if (paygs.FailedOrNull || paygs.Result.Count == 0)
                    Message = paygs.FailedOrNull ? paygs.Message : $"No payment summaries for that employer in {fy}";
                else
                {
                    // Each employee id is requested once, however many summaries share it.
                    var employees = await employeeQuery.GetEmployeeDtos(paygs.Result.Select(a => a.EmployeeId).Distinct().ToArray());
                    // The service's own signed-in username is passed along with the summaries and
                    // employee records.
                    var result = await stpService.AddEmployerFinalUpdateAsync(employer, paygs.Result, employees.Result, stpService.SignedInUsername, null);
                    Message = result.Message;
                }
            }
            catch (Exception ex)
            {
                logger?.Log(ex.Message, Category.Exception);
                Message = ex.Message;
            }
            // IsWorking is cleared before ExecuteLoadFinals, which sets and clears it itself.
            // Finals reload whether creation succeeded or not.
            IsWorking = false;
            ExecuteLoadFinals();
        }

        /// <summary>
        /// Makes the STP pay event of the chosen employer from its payslips of the week.
        /// </summary>
        private async void ExecuteCreate()
        {
            if (Employers.CurrentItem is not Contractor employer)
            {
                Message = "Choose an employer first";
                return;
            }
            IsWorking = true;
            try
            {
                // Week.Date to Date+6 spans seven days: a week whose Date is day D reads payslips
                // from D through D+6.
                var payslips = await payslipQuery.GetPayslipYtdsForContractor(Week.Date, Week.Date.AddDays(6), employer.Id);
                // A null or empty result counts as nothing to send; a failed query shows its own
                // message instead.
                if (!payslips.Success || payslips.Result == null || payslips.Result.Count == 0)
                    Message = payslips.Success ? "No payslips for that employer this week" : payslips.Message;
                else
                {
                    // Employees are fetched for the employer and the week, not taken from the
                    // payslips.
                    var employees = await employeeQuery.GetDtosForContractor(employer.Id, Week);
                    var result = await stpService.AddContractorPayRunAsync(employer, payslips.Result, employees, stpService.SignedInUsername);
                    Message = result.Message;
                }
            }
            catch (Exception ex)
            {
                logger?.Log(ex.Message, Category.Exception);
                Message = ex.Message;
            }
            IsWorking = false;
            // Reloads the week after success or failure, so a new event shows up in the list.
            ExecuteLoad();
        }

        /// <summary>
        /// Runs whenever IsWorking changes and after setup, because the command checks read fields
        /// that raise nothing themselves.
        /// </summary>
        private void raise()
        {
            LoadCommand.RaiseCanExecuteChanged();
            PreviousWeekCommand.RaiseCanExecuteChanged();
            NextWeekCommand.RaiseCanExecuteChanged();
            CreateCommand.RaiseCanExecuteChanged();
            LoadFinalsCommand.RaiseCanExecuteChanged();
            CreateFinalCommand.RaiseCanExecuteChanged();
            SignInCommand.RaiseCanExecuteChanged();
            SignOutCommand.RaiseCanExecuteChanged();
        }
    }
}
