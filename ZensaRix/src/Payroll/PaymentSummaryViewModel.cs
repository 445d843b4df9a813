/*
 * Loads the non-archived employers once, ordered by name, into a collection view. Its current item
 * is the employer that loading and the email-all command work on. Loading asks the PAYG query for
 * that employer's year-to-date summaries for the chosen financial year. Emailing sends a command
 * through the message stream, either for the whole employer or for the employee ids of the
 * selected rows. Each outcome goes out on MessageReceived: plain text for progress, and results
 * prefixed with "error" or "success". IsWorking disables loading and both email commands while any
 * of them runs.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Data;
using Prism.Commands;
using GalviVan.Payroll;
using GalviVan.UI;
using Yummy.App;
using Yummy.Contractors;
using Yummy.Logging;
using Yummy.Payroll;
using Yummy.Types;

namespace ZensaRix.Payroll
{
    /// <summary>
    /// Payment summaries page: the year-to-date pay of each employee of one employer for one
    /// financial year. Progress goes to the message log, "error"/"success" tagged as the view
    /// expects.
    /// </summary>
    public class PaymentSummaryViewModel : NavigationViewModelBase
    {
        private readonly PaygWebQuery paygQuery;
        private readonly IContractorQuery contractorQuery;
        private readonly IMessageStream messageStream;
        private readonly ILoggerFacade logger;
        private readonly FarmAppSettings farmApp;
        /// <summary>
        /// Feeds MessageReceived. The view reads the prefix, so "error" and "success" are joined to
        /// the text without a space.
        /// </summary>
        private readonly Subject<string> messageSubject = new Subject<string>();
        private readonly ObservableCollection<Contractor> contractors = new ObservableCollection<Contractor>();
        private bool listsLoaded;

        public PaymentSummaryViewModel(PaygWebQuery paygQuery, IContractorQuery contractorQuery, IMessageStream messageStream,
                                       ILoggerFacade logger, FarmAppSettings farmApp)
        {
            Title = "Payment Summaries";
            this.paygQuery = paygQuery;
            this.contractorQuery = contractorQuery;
            this.messageStream = messageStream;
            this.logger = logger;
            this.farmApp = farmApp;
            // The view over the private list carries the current item, which is the chosen
            // employer.
            Contractors = new ListCollectionView(contractors);
            FinancialYear = YummyFinYear.CreateFrom(DateTime.Today);
            LoadCommand = new DelegateCommand(ExecuteLoad, () => !IsWorking);
            // Changing the year reloads at once; with no employer chosen, the load only posts the
            // choose-an-employer error.
            PreviousYearCommand = new DelegateCommand(() => { FinancialYear = FinancialYear.GetLastYear(); ExecuteLoad(); });
            NextYearCommand = new DelegateCommand(() => { FinancialYear = FinancialYear.GetNextYear(); ExecuteLoad(); });
            EmailCommand = new DelegateCommand(ExecuteEmail, () => !IsWorking);
            EmailSelectedCommand = new DelegateCommand<IList>(ExecuteEmailSelected, _ => !IsWorking);
        }

        public IObservable<string> MessageReceived => messageSubject.AsObservable();
        public ListCollectionView Contractors { get; }
        public ObservableCollection<PaymentSummaryYtd> Summaries { get; } = new ObservableCollection<PaymentSummaryYtd>();
        public DelegateCommand LoadCommand { get; }
        public DelegateCommand PreviousYearCommand { get; }
        public DelegateCommand NextYearCommand { get; }
        public DelegateCommand EmailCommand { get; }
        public DelegateCommand<IList> EmailSelectedCommand { get; }

        private YummyFinYear financialYear;
        public YummyFinYear FinancialYear { get => financialYear; private set { financialYear = value; RaisePropertyChanged(); } }

        private bool isWorking;
        public bool IsWorking { get => isWorking; private set { isWorking = value; RaisePropertyChanged(); LoadCommand.RaiseCanExecuteChanged(); EmailCommand.RaiseCanExecuteChanged(); EmailSelectedCommand.RaiseCanExecuteChanged(); } }

        public override async void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            if (listsLoaded)
                return;
            try
            {
                foreach (var c in (await contractorQuery.GetAllAsync()).Where(c => !c.Archived).OrderBy(c => c.ContractorName))
                    contractors.Add(c);
                listsLoaded = true;
                // Makes the first employer current, so Load works without a pick. An empty list
                // leaves no current item.
                Contractors.MoveCurrentToFirst();
            }
            catch (Exception ex)
            {
                logger?.Log(ex.Message, Category.Exception);
                // listsLoaded stays false here, and the error goes out with its prefix.
                messageSubject.OnNext("error" + ex.Message);
            }
        }

        private async void ExecuteLoad()
        {
            // Checked before IsWorking is set, so a missing employer changes nothing on screen.
            if (Contractors.CurrentItem is not Contractor contractor)
            {
                messageSubject.OnNext("errorChoose an employer first");
                return;
            }
            IsWorking = true;
            Summaries.Clear();
            messageSubject.OnNext($"Loading {FinancialYear} for {contractor.ContractorName}...");
            try
            {
                var result = await paygQuery.GetYtdForContractorAsync(FinancialYear.StartDate, FinancialYear.EndDate, contractor.Id);
                // A failed result or a null list posts the query's message as an error and leaves
                // Summaries empty.
                if (result.Success && result.Result != null)
                {
                    foreach (var s in result.Result.OrderBy(s => s.EmployeeName))
                        Summaries.Add(s);
                    // Totals are summed over the rows shown. For example, two employees with gross
                    // 1000 and 500 give gross 1,500 in the local currency format.
                    messageSubject.OnNext($"success{Summaries.Count} payment summaries, gross {Summaries.Sum(s => s.GrossYtd):C}, tax {Summaries.Sum(s => s.TaxYtd):C}");
                }
                else
                    messageSubject.OnNext("error" + result.Message);
            }
            catch (Exception ex)
            {
                logger?.Log(ex.Message, Category.Exception);
                messageSubject.OnNext("error" + ex.Message);
            }
            IsWorking = false;
        }

        /// <summary>
        /// Emails the payment summaries of every employee of the chosen employer for the financial
        /// year (the year is sent as the calendar year it ends in).
        /// </summary>
        private async void ExecuteEmail()
        {
            if (Contractors.CurrentItem is not Contractor contractor)
            {
                messageSubject.OnNext("errorChoose an employer first");
                return;
            }
            // Each command gets a new Guid, so two sends for the same year and employer are
            // separate commands.
            var cmd = new EmailPaymentSummariesCommand(Guid.NewGuid(), new YummyYear(FinancialYear.EndDate.Year), contractor.Id);
            await send(cmd, $"Emailing payment summaries {FinancialYear} of {contractor.ContractorName}...");
        }

        /// <summary>
        /// Emails the payment summaries of the selected rows for the financial year.
        /// </summary>
        private async void ExecuteEmailSelected(IList selected)
        {
            // A null selection counts as none. Distinct keeps each employee once, and rows of
            // other types are ignored.
            var ids = (selected ?? Array.Empty<object>()).OfType<PaymentSummaryYtd>().Select(s => s.EmployeeId).Distinct().ToArray();
            if (ids.Length == 0)
            {
                messageSubject.OnNext("errorSelect the employees first");
                return;
            }
            var cmd = new EmailSomePaymentSummariesCommand(Guid.NewGuid(), new YummyYear(FinancialYear.EndDate.Year), ids);
            await send(cmd, $"Emailing {ids.Length} payment summaries {FinancialYear}...");
        }

        /// <summary>
        /// Shared by both email commands: sets IsWorking, posts the progress text, then posts the
        /// result. Success only means the command was accepted.
        /// </summary>
        private async System.Threading.Tasks.Task send<T>(T cmd, string progress) where T : IMessage
        {
            IsWorking = true;
            messageSubject.OnNext(progress);
            try
            {
                var result = await messageStream.SendAsync(cmd);
                messageSubject.OnNext(result.Success ? "successCommand received, emails will be sent." : "error" + result.Message);
            }
            catch (Exception ex)
            {
                logger?.Log(ex.Message, Category.Exception);
                messageSubject.OnNext("error" + ex.Message);
            }
            // Reached after success and after a caught error, so the commands enable again either
            // way.
            IsWorking = false;
        }
    }
}
