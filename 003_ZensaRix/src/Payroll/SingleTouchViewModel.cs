using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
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
        private readonly ObservableCollection<Contractor> employers = new ObservableCollection<Contractor>();
        private readonly List<IDisposable> subscriptions = new List<IDisposable>();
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
            Week = YummyWeek.FromDate(DateTime.Today).GetLastWeek();
            LoadCommand = new DelegateCommand(ExecuteLoad, () => !IsWorking);
            PreviousWeekCommand = new DelegateCommand(() => { Week = Week.GetLastWeek(); ExecuteLoad(); }, () => !IsWorking);
            NextWeekCommand = new DelegateCommand(() => { Week = Week.GetNextWeek(); ExecuteLoad(); }, () => !IsWorking);
            CreateCommand = new DelegateCommand(ExecuteCreate, () => !IsWorking && stpService != null);
            SignInCommand = new DelegateCommand(async () => Message = (await stpService.SignInAsync()).Message, () => stpService != null);
            SignOutCommand = new DelegateCommand(async () => Message = (await stpService.SignOutAsync()).Message, () => stpService != null);
        }

        public ObservableCollection<PayEventVM> PayEvents { get; } = new ObservableCollection<PayEventVM>();
        public ListCollectionView Employers { get; }
        public DelegateCommand LoadCommand { get; }
        public DelegateCommand PreviousWeekCommand { get; }
        public DelegateCommand NextWeekCommand { get; }
        public DelegateCommand CreateCommand { get; }
        public DelegateCommand SignInCommand { get; }
        public DelegateCommand SignOutCommand { get; }

        private YummyWeek week;
        public YummyWeek Week { get => week; private set { week = value; RaisePropertyChanged(); } }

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
            if (stpService != null)
                return;
            try
            {
                var settings = await farmApp.AppSettingsQuery.GetFMSSettings();
                stpService = new Stp2Service(messageStream, farmApp.Org, farmApp.YummyUser?.Username, farmApp.StationName, farmApp.AppDataFolder,
                                             settings.Result?.UseEmbeddedBrowserStp ?? false,
                                             farmApp.LocalConfig.GetBoolean(StpTestingModeKey) ?? false);
                foreach (var c in (await contractorQuery.GetAllAsync()).Where(c => c.StpEnabled && !c.Archived).OrderBy(c => c.ContractorName))
                    employers.Add(c);
                Employers.MoveCurrentToFirst();
            }
            catch (Exception ex)
            {
                logger?.Log(ex.Message, Category.Exception);
                Message = ex.Message;
            }
            raise();
            ExecuteLoad();
        }

        /// <summary>
        /// Lists the week's pay events; individual update events are handed to the pay event of
        /// their employer, and the newest event of each employer is marked most recent.
        /// </summary>
        private async void ExecuteLoad()
        {
            if (stpService == null)
                return;
            IsWorking = true;
            foreach (var s in subscriptions) s.Dispose();
            subscriptions.Clear();
            foreach (var p in PayEvents) p.Dispose();
            PayEvents.Clear();
            try
            {
                var histories = (await payrunQuery.GetStpHistoryAsync(Week)).ToList();
                foreach (var group in histories.Where(h => !h.IsUpdate).GroupBy(h => h.ContractorId))
                {
                    var employer = await contractorQuery.GetAsync(group.Key);
                    var updates = histories.Where(h => h.IsUpdate && h.ContractorId == group.Key).ToList();
                    var newest = group.OrderBy(h => h.EventDate).Last();
                    foreach (var stp in group.OrderBy(h => h.EventDate))
                    {
                        var vm = new PayEventVM(stp, updates, stpService, employeeQuery, payslipQuery, paygQuery, employer, false, stp == newest);
                        subscriptions.Add(vm.MessageReceived.Subscribe(m => Message = m));
                        PayEvents.Add(vm);
                    }
                }
                Message = $"{PayEvents.Count} pay events for the week of {Week.Date:d}";
            }
            catch (Exception ex)
            {
                logger?.Log(ex.Message, Category.Exception);
                Message = ex.Message;
            }
            IsWorking = false;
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
                var payslips = await payslipQuery.GetPayslipYtdsForContractor(Week.Date, Week.Date.AddDays(6), employer.Id);
                if (!payslips.Success || payslips.Result == null || payslips.Result.Count == 0)
                    Message = payslips.Success ? "No payslips for that employer this week" : payslips.Message;
                else
                {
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
            ExecuteLoad();
        }

        private void raise()
        {
            LoadCommand.RaiseCanExecuteChanged();
            PreviousWeekCommand.RaiseCanExecuteChanged();
            NextWeekCommand.RaiseCanExecuteChanged();
            CreateCommand.RaiseCanExecuteChanged();
            SignInCommand.RaiseCanExecuteChanged();
            SignOutCommand.RaiseCanExecuteChanged();
        }
    }
}
