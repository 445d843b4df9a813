/*
 * Holds the editing state for one employee's deduction accounts, or for their leave entitlements
 * when built in entitlements mode. Load records employeeId and fills the list for that mode. Every
 * step after an await compares employeeId again, so a slower reply meant for an earlier employee
 * is thrown away. Choosing SelectedAccount copies that account into the editable fields. The
 * command handlers check those fields, build an account command and pass it to Send. Send posts
 * the command on the message stream, reloads the same employee on success and then shows the done
 * message.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Yummy.Employees;
using Yummy.Payroll;
using Yummy.Types;

namespace ZensaRix.People
{
    /// <summary>
    /// The deduction accounts (advances, rent, and the like repaid from pay) of the employee shown in
    /// the employee editor, with the commands that open, adjust, rename and archive them. Made with
    /// entitlements true it shows the employee's leave entitlements from the last year's payslips
    /// instead.
    /// </summary>
    public class EmployeeDeductionsVM : BindableBase
    {
        private readonly IEmployeeQuery employeeQuery;
        private readonly IPayslipQuery payslipQuery;
        private readonly IMessageStream messageStream;
        /// <summary>
        /// Null before the first Load and after Clear. It is the employee that new accounts are
        /// opened for, and the token that async steps compare to drop stale replies.
        /// </summary>
        private int? employeeId;

        public EmployeeDeductionsVM(IEmployeeQuery employeeQuery, IPayslipQuery payslipQuery, IMessageStream messageStream, bool entitlements = false)
        {
            this.employeeQuery = employeeQuery;
            this.payslipQuery = payslipQuery;
            this.messageStream = messageStream;
            IsEntitlements = entitlements;
            OpenAccountCommand = new DelegateCommand(ExecuteOpenAccount);
            AdjustAccountCommand = new DelegateCommand(ExecuteAdjustAccount);
            RenameAccountCommand = new DelegateCommand(ExecuteRenameAccount);
            ArchiveAccountCommand = new DelegateCommand(ExecuteArchiveAccount);
            AddCustomDeductionCommand = new DelegateCommand(ExecuteAddCustomDeduction);
        }

        /// <summary>
        /// Fixed at construction. It decides whether Load fills Accounts or Entitlements, and
        /// whether pay item types are loaded at all.
        /// </summary>
        public bool IsEntitlements { get; }
        public ObservableCollection<EmployeeAccount> Accounts { get; } = new ObservableCollection<EmployeeAccount>();
        public ObservableCollection<PayeeEntitlementDisplay> Entitlements { get; } = new ObservableCollection<PayeeEntitlementDisplay>();
        /// <summary>
        /// Filled when the first deductions Load finds it empty, and refilled after a custom
        /// deduction is added. Archived types are never in it.
        /// </summary>
        public ObservableCollection<PayslipItemType> PayItemTypes { get; } = new ObservableCollection<PayslipItemType>();

        private string message;
        public string Message { get => message; set { message = value; RaisePropertyChanged(); } }

        private EmployeeAccount selectedAccount;
        /// <summary>
        /// Choosing an account copies it into the fields below, ready to adjust or rename.
        /// </summary>
        public EmployeeAccount SelectedAccount
        {
            get => selectedAccount;
            set
            {
                selectedAccount = value;
                RaisePropertyChanged();
                // A null selection, as set by Clear, leaves the edit fields holding whatever they
                // had.
                if (value == null)
                    return;
                AccountName = value.AccountName;
                OpeningDate = value.OpeningDate;
                StartingBalance = value.StartingBalance;
                AutoRepayment = value.AutoRepayment;
                PayslipDescription = value.PayslipDescription;
                ClosingDate = value.ClosingDate;
                // The account stores only a pay item id, which is matched against the loaded
                // types. If the account's type is archived, or the types are not loaded, it
                // matches nothing and PayItemType becomes null.
                PayItemType = PayItemTypes.FirstOrDefault(a => a.Id == value.PayItemType);
            }
        }

        private string accountName;
        public string AccountName { get => accountName; set { accountName = value; RaisePropertyChanged(); } }
        /// <summary>
        /// Starts at today, so opening a new account needs only a name and a pay item.
        /// </summary>
        private DateTime? openingDate = DateTime.Today;
        public DateTime? OpeningDate { get => openingDate; set { openingDate = value; RaisePropertyChanged(); } }
        private decimal? startingBalance;
        public decimal? StartingBalance { get => startingBalance; set { startingBalance = value; RaisePropertyChanged(); } }
        private decimal autoRepayment;
        public decimal AutoRepayment { get => autoRepayment; set { autoRepayment = value; RaisePropertyChanged(); } }
        private string payslipDescription;
        public string PayslipDescription { get => payslipDescription; set { payslipDescription = value; RaisePropertyChanged(); } }
        private DateTime? closingDate;
        public DateTime? ClosingDate { get => closingDate; set { closingDate = value; RaisePropertyChanged(); } }
        private PayslipItemType payItemType;
        public PayslipItemType PayItemType { get => payItemType; set { payItemType = value; RaisePropertyChanged(); } }
        private string deductionTitle;
        public string DeductionTitle { get => deductionTitle; set { deductionTitle = value; RaisePropertyChanged(); } }

        public DelegateCommand OpenAccountCommand { get; }
        public DelegateCommand AdjustAccountCommand { get; }
        public DelegateCommand RenameAccountCommand { get; }
        public DelegateCommand ArchiveAccountCommand { get; }
        public DelegateCommand AddCustomDeductionCommand { get; }

        public async Task Load(int employeeId)
        {
            this.employeeId = employeeId;
            // Both lists are emptied before any await, so the previous employee's rows never show
            // while the new ones load.
            Accounts.Clear();
            Entitlements.Clear();
            if (IsEntitlements)
            {
                await LoadEntitlements(employeeId);
                return;
            }
            if (PayItemTypes.Count == 0)
                await LoadPayItemTypes();
            var result = await employeeQuery.GetAccounts(employeeId);
            // A later Load or Clear while this one waited wins.
            if (this.employeeId != employeeId)
                return;
            if (!result.Success)
            {
                Message = result.Message;
                return;
            }
            // False sorts before true, so active accounts come first and archived ones last. Each
            // group is ordered by opening date: active accounts opened on 1 Mar and 1 Jan list as
            // Jan, Mar, then the archived ones.
            foreach (var a in result.Result.OrderBy(a => a.Archived).ThenBy(a => a.OpeningDate))
                Accounts.Add(a);
            // A null message clears any earlier status once there are rows to show.
            Message = Accounts.Count == 0 ? "No deduction accounts" : null;
        }

        /// <summary>
        /// The balances are those of the latest payslip in the last year; accrued and taken add up
        /// that year's payslips.
        /// </summary>
        private async Task LoadEntitlements(int employeeId)
        {
            // The window runs from one year before today up to today, so only payslips in that
            // range count.
            var result = await payslipQuery.GetPayslipYtds(DateTime.Today.AddYears(-1), DateTime.Today, employeeId);
            if (this.employeeId != employeeId)
                return;
            // SuccessWithValue also needs a result to be present, not only a successful call.
            if (!result.SuccessWithValue)
            {
                Message = result.Message;
                return;
            }
            // Ordering by PayPeriodEnd and taking the last item gives the newest payslip. It is
            // null when the year has no payslips, and then the list stays empty and shows "No
            // entitlements".
            var latest = result.Result.OrderBy(a => a.PayPeriodEnd).LastOrDefault();
            // Accruals from every payslip in the window are combined with the totals from the
            // newest payslip alone.
            if (latest != null)
                foreach (var e in PayeeEntitlementDisplay.From(result.Result.SelectMany(a => a.PeriodAccruals), latest.EntitlementTotals))
                    Entitlements.Add(e);
            Message = Entitlements.Count == 0 ? "No entitlements" : null;
        }

        private async Task LoadPayItemTypes()
        {
            var types = await payslipQuery.GetPayslipItemTypes();
            // Clearing first keeps repeated calls from adding duplicates. A failed query leaves
            // the list empty and sets no message.
            PayItemTypes.Clear();
            if (types.SuccessWithValue)
                foreach (var t in types.Result.Where(a => !a.Archived).OrderBy(a => a.Description))
                    PayItemTypes.Add(t);
        }

        private async void ExecuteOpenAccount()
        {
            // All four values are needed because the new account is built from them directly.
            // StartingBalance and ClosingDate may stay null.
            if (employeeId == null || string.IsNullOrWhiteSpace(AccountName) || PayItemType == null || OpeningDate == null)
            {
                Message = "Enter the account name, pay item and opening date";
                return;
            }
            var account = new EmployeeAccount(null, employeeId.Value, OpeningDate.Value, AccountName, StartingBalance, AutoRepayment,
                PayslipDescription, PayItemType.Id, ClosingDate, false, DateTimeOffset.Now, null);
            // Each click builds a command with a fresh Guid, so two clicks send two separate open
            // commands.
            await Send(new OpenEmployeeAccountCommand(Guid.NewGuid(), account), "Account opened");
        }

        private async void ExecuteAdjustAccount()
        {
            // A cleared opening date also gives "Choose an account", even when an account is
            // chosen.
            if (SelectedAccount?.AccountId == null || OpeningDate == null)
            {
                Message = "Choose an account";
                return;
            }
            // The account name is not part of an adjustment; renaming is done by its own command.
            await Send(new AdjustEmployeeAccountCommand(Guid.NewGuid(), SelectedAccount.AccountId.Value, OpeningDate.Value, StartingBalance,
                AutoRepayment, PayslipDescription, ClosingDate), "Account adjusted");
        }

        private async void ExecuteRenameAccount()
        {
            if (SelectedAccount?.AccountId == null || string.IsNullOrWhiteSpace(AccountName))
            {
                Message = "Choose an account and enter its new name";
                return;
            }
            // The old name comes from the chosen account, and the new name from the edited
            // AccountName field.
            await Send(new RenameAccountCommand(Guid.NewGuid(), SelectedAccount.AccountId.Value, SelectedAccount.AccountName, AccountName),
                "Account renamed");
        }

        /// <summary>
        /// Archives the chosen account, or brings it back if it is archived.
        /// </summary>
        private async void ExecuteArchiveAccount()
        {
            if (SelectedAccount?.AccountId == null)
            {
                Message = "Choose an account";
                return;
            }
            // The archive flag is sent as the opposite of the account's current state, and the
            // message is picked from that state before sending. An archived account therefore gets
            // "Account restored".
            await Send(new ArchiveAccountCommand(Guid.NewGuid(), SelectedAccount.AccountId.Value, !SelectedAccount.Archived),
                SelectedAccount.Archived ? "Account restored" : "Account archived");
        }

        private async void ExecuteAddCustomDeduction()
        {
            if (string.IsNullOrWhiteSpace(DeductionTitle))
            {
                Message = "Enter the deduction title";
                return;
            }
            // After a success the title is cleared and the pay item types are reloaded, so the new
            // deduction can be chosen for an account.
            if (await Send(new AddCustomDeductionCommand(Guid.NewGuid(), DeductionTitle), "Deduction added"))
            {
                DeductionTitle = null;
                await LoadPayItemTypes();
            }
        }

        private async Task<bool> Send<T>(T command, string done) where T : IYummyCommand
        {
            var result = await messageStream.SendAsync(command);
            if (!result.Success)
            {
                Message = result.Message;
                return false;
            }
            // Reloads only when an employee is loaded. The done message then replaces any message
            // the reload set.
            if (employeeId.HasValue)
                await Load(employeeId.Value);
            Message = done;
            return true;
        }

        public void Clear()
        {
            // Nulling the id makes any Load still waiting discard its reply when it arrives.
            employeeId = null;
            Accounts.Clear();
            Entitlements.Clear();
            SelectedAccount = null;
            Message = null;
        }
    }
}
