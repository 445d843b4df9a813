/*
 * Loads one contractor's super records for a chosen quarter, lists them, and reports validation
 * problems as text lines on MessageReceived, which the page view shows as a log. On navigation,
 * loadLists fetches the default fund and all contractors once. After that, a change of period or
 * of selected contractor calls RunQuery, which clears the records and log and refills them.
 * setPeriod rebuilds the contractor list to those active since the period start, with the
 * selection handler detached while it does so. MakeSuperCommand writes the records to a CSV and
 * opens it, and FixSuperCommand repairs invalid records and revalidates them.
 */
using Prism.Commands;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Data;
using Yummy.App;
using GalviVan.UI;
using Yummy.Contractors;
using Yummy.Logging;
using Yummy.Payroll;
using Yummy.Reporter.Payroll;
using Yummy.Types;
using ZensaRix.CommonViews;

namespace ZensaRix.Payroll
{
    public class SuperPageViewModel : NavigationViewModelBase
    {
        #region fields

        /// <summary>
        /// Carries log lines to the view; the exact string "clear" tells the view to empty the log
        /// rather than show text.
        /// </summary>
        Subject<string> messageSubject = new Subject<string>();
        private ISuperQuery superQuery;
        private IContractorQuery contractorQuery;
        private ILoggerFacade logger;
        private readonly PeriodViewModel periodNavigator;
        private readonly int seasonStartMonth;
        private readonly FarmAppSettings farmApp;
        private string message;
        private SuperFund defaultFund;
        private Contractor[] allContractors;
        private ObservableCollection<Contractor> contractors;
        private ObservableCollection<EmployeeSuperRecord> superRecords;
        /// <summary>
        /// Each RunQuery call takes the next number; a call whose number no longer matches when its
        /// server response arrives drops that response, so only the latest query fills the list.
        /// </summary>
        private int queryVersion;

        #endregion

        #region construct

        /// <summary>
        /// Gives the view one fixed record and no services; commands, contractor list and period
        /// events are left unset here.
        /// </summary>
        public SuperPageViewModel()
        {
            this.periodNavigator = new PeriodViewModel();
            periodNavigator.ShowDay = false;
            periodNavigator.ShowWeek = false;
            periodNavigator.ShowQuarter = true;

            superRecords = new ObservableCollection<EmployeeSuperRecord>();
            SuperRecordsCV = new ListCollectionView(superRecords);
            superRecords.Add(new EmployeeSuperRecord(
                19291,
                System.DateTime.Now,
                System.DateTime.Now,
                System.DateTime.Now,
                System.DateTime.Now,
                100,
                "", "Jamie", "Sample", "",
                "m",
                System.DateTime.Now,
                "1234567890",
                "", "", "", "", "",
                "Super Fun", "3214", "X1234",
                "4", 1, "Hard Workers",
                "worker@company.example",
                "0400000000"
                ));
        }

        public SuperPageViewModel(FarmAppSettings farmApp, ISuperQuery superQuery,
            IContractorQuery contractorQuery, ILoggerFacade logger)
        {
            this.superQuery = superQuery;
            this.contractorQuery = contractorQuery;
            this.logger = logger;
            this.seasonStartMonth = farmApp.Org.SeasonStartMonth;
            this.farmApp = farmApp;

            this.periodNavigator = new PeriodViewModel();
            // onPeriodChanged ignores period changes until loadLists has filled allContractors.
            periodNavigator.PeriodChanged.Subscribe(onPeriodChanged);
            periodNavigator.ShowDay = false;
            periodNavigator.ShowWeek = false;
            periodNavigator.ShowQuarter = true;
            periodNavigator.Add24HoursToEndTime = false;

            // For example, run on 10 August, the date passed to GetQuarter is 10 May.
            var prev3Months = YummyYear.GetQuarter(System.DateTime.Now.AddMonths(-3));
            periodNavigator.SetPeriod(prev3Months.Start, prev3Months.End);

            MakeSuperCommand = new DelegateCommand(ExecuteMakeSuper);
            FixSuperCommand = new DelegateCommand(ExecuteFixSuper);

            this.contractors = new ObservableCollection<Contractor>();
            this.ContractorsCV = new ListCollectionView(contractors);
            // Picking another contractor reruns the query; setPeriod detaches this handler while
            // it refills the list.
            this.ContractorsCV.CurrentChanged += ContractorsCV_CurrentChanged;

            superRecords = new ObservableCollection<EmployeeSuperRecord>();
            SuperRecordsCV = new ListCollectionView(superRecords);
        }

        #endregion

        #region properties

        public override string Title
        {
            get { return "Super"; }
        }

        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                OnPropertyChanged(nameof(Message));
            }
        }
        public PeriodViewModel PeriodNavigator { get { return periodNavigator; } }

        public ListCollectionView ContractorsCV { get; private set; }
        public ListCollectionView SuperRecordsCV { get; private set; }
        /// <summary>
        /// AsObservable hides the subject, so subscribers can only listen and cannot push messages.
        /// </summary>
        public IObservable<string> MessageReceived { get { return messageSubject.AsObservable(); } }
        public DelegateCommand MakeSuperCommand { get; private set; }
        public DelegateCommand FixSuperCommand { get; private set; }

        #endregion

        private async void ExecuteMakeSuper()
        {
            // Does nothing when no records are loaded; otherwise the CSV path returned by the
            // reporter is opened through the shell, and a failure to launch is swallowed.
            if (superRecords.Count == 0) return;
            SuperReporter input = await SuperReporter.Create(farmApp.OutputFolder, logger);
            string file = await input.ContractorSuperCsv(superRecords);

            await Task.Delay(500);
            // open csv file
            var startInfo = new System.Diagnostics.ProcessStartInfo(file);
            startInfo.UseShellExecute = true;
            try
            {
                System.Diagnostics.Process.Start(startInfo);
            }
            catch (Exception) { }
        }
        private async void ExecuteFixSuper()
        {
            if (superRecords.Count == 0) return;

            // Each record failing validation against the default fund is rewritten from the
            // primary company and the default fund name and USI; passing records are kept as they
            // are, and then the list and log are refilled in the same order.
            var contractor = await contractorQuery.GetPrimaryCompanyAsync();
            var fixedSupers = new List<EmployeeSuperRecord>();
            foreach (var supe in superRecords)
            {
                if (supe.Validate(defaultFund.SuperFundName, defaultFund.USI).pass == false)
                {
                    supe.FixInvalidDetails(contractor, defaultFund.SuperFundName, defaultFund.USI);
                }
                fixedSupers.Add(supe);
            }
            superRecords.Clear();
            messageSubject.OnNext("clear");

            for (var si = 0; si < fixedSupers.Count; si++)
            {
                // The pause shrinks as records are added: 505 ms before the first (500/1+5), 255
                // ms before the second (500/2+5), 105 ms before the third (500/5+5), and 5 ms from
                // si = 23 on, where integer division gives 0.
                await Task.Delay(500 / (si * si + 1) + 5);
                var rec = fixedSupers[si];
                superRecords.Add(rec);
                // Revalidating after the fix logs any problems that remain, one line per message,
                // prefixed by employee id.
                var val = rec.Validate(defaultFund.SuperFundName, defaultFund.USI);
                foreach (var m in val.Item2)
                {
                    messageSubject.OnNext($"{rec.EmployeeId}: {m}");
                }
            }
        }

        async Task loadLists()
        {
            // Loading happens only until contractors have loaded once; after a failure
            // allContractors stays null, so the next navigation tries again.
            if (allContractors != null) return;
            Message = "loading...";
            try
            {
                defaultFund = await superQuery.GetDefaultSuperFund();
                var contractorsTask = contractorQuery.GetAllAsync();
                var contractors = await contractorsTask;
                allContractors = contractors.ToArray();

                // Fills the contractor list for the navigator's current period.
                setPeriod(periodNavigator.FromDate, periodNavigator.ToDate);
            }
            catch
            {
                Message = "Query failed, check your internet and try again";
                await Task.Delay(2000);
            }
        }

        async Task RunQuery(DateTime from, DateTime to, Contractor contractor)
        {
            // The number is taken before anything awaits, and the list and log are cleared before
            // the contractor check, so a missing contractor leaves both empty.
            var version = ++queryVersion;
            superRecords.Clear();
            messageSubject.OnNext("clear");

            if (contractor == null)
            {
                Message = "Please select a contractor / employer";
                return;
            }

            var contractorSuper = await superQuery.GetContractorSuperAsync(from, to, contractor.Id);
            // A newer query started while this one awaited the server, so this result is stale.
            if (version != queryVersion) return;
            if (contractorSuper.Success)
            {
                // Records are listed in employee id order, and each validation message is logged
                // as "id: message".
                foreach (var paygrade in contractorSuper.Result.OrderBy(a => a.EmployeeId))
                {
                    superRecords.Add(paygrade);
                    var val = paygrade.Validate(defaultFund.SuperFundName, defaultFund.USI);
                    foreach (var m in val.Item2)
                    {
                        messageSubject.OnNext($"{paygrade.EmployeeId}: {m}");
                    }
                }
                Message = $"{superRecords.Count} records for {contractor.ContractorName}";
            }
            else
            {
                Message = "Could not load super records. " + contractorSuper.Message;
            }

        }

        public override void OnNavigatedTo()
        {
            // Reload from server
            base.OnNavigatedTo();
            loadLists();
        }

        async void onPeriodChanged((DateTime from, DateTime to) period)
        {
            // IsWorking stays set for the whole refresh; the contractor list is rebuilt for the
            // new period before the query reads the selection from it.
            if (allContractors == null) return;
            periodNavigator.IsWorking = true;
            setPeriod(period.from, period.to);
            await RunQuery(period.from, period.to, getContractor());
            periodNavigator.IsWorking = false;
        }

        async void setPeriod(DateTime from, DateTime to)
        {
            var contractor = getContractor();

            // A contractor is kept if it was last active on or after the period start, so one last
            // active in March is dropped when the period starts in April; the query is lazy and is
            // enumerated again by FirstOrDefault below.
            var contractors = allContractors.Where(a => a.LastActive >= from)
                .OrderBy(c => c.ContractorName);

            // The handler is detached so that clearing, refilling and reselecting don't each start
            // a RunQuery; onPeriodChanged runs the query itself afterwards.
            this.ContractorsCV.CurrentChanged -= ContractorsCV_CurrentChanged;
            this.contractors.Clear();

            foreach (var c in contractors)
            {
                this.contractors.Add(c);
            }

            if (contractor != null)
            {
                // The previous selection was read before the clear and is restored by id; if it's
                // no longer in the filtered list, FirstOrDefault gives null and nothing is
                // selected.
                this.ContractorsCV.MoveCurrentTo(contractors.FirstOrDefault(a => a.Id == contractor.Id));
            }
            else
            {
                this.ContractorsCV.MoveCurrentTo(null);
            }
            this.ContractorsCV.CurrentChanged += ContractorsCV_CurrentChanged;
        }

        Contractor getContractor()
        {
            var contractor = ContractorsCV.CurrentItem as Contractor;

            if (contractor != null)
            {
                // An Id of -1 counts as no selection, as does a missing current item; RunQuery
                // then asks the user to pick a contractor.
                if (contractor.Id != -1)
                    return contractor;
            }
            return null;
        }

        /// <summary>
        /// Reruns the query for the navigator's current period whenever the selected contractor
        /// changes.
        /// </summary>
        private async void ContractorsCV_CurrentChanged(object sender, EventArgs e)
        {
            periodNavigator.IsWorking = true;

            await RunQuery(periodNavigator.FromDate, periodNavigator.ToDate, getContractor());
            periodNavigator.IsWorking = false;
        }


    }
}
