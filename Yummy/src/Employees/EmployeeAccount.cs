/*
 * Sorts an employee's pay transactions into accounts. FromTransactions gives each account the
 * transactions of its pay item type that fall within its open period. It adds an opening-balance
 * entry for a non-zero starting balance. It then groups any transactions left over by pay item
 * type into new accounts with no id. Apply lets a closing event set ClosingDate, the only property
 * with a setter usable after initialisation.
 */
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Yummy.Payroll;

namespace Yummy.Employees;

public record EmployeeAccount
{
    [JsonConstructor]
    public EmployeeAccount(int? AccountId, int EmployeeId, DateTime OpeningDate, string AccountName,
        decimal? StartingBalance, decimal AutoRepayment, string PayslipDescription, int PayItemType, DateTime? ClosingDate,
        bool Archived, DateTimeOffset ModifiedAt, string Modifier,
        IEnumerable<EmployeeAccountTransaction>? Transactions = null)
    {
        this.AccountId = AccountId;
        this.EmployeeId = EmployeeId;
        this.OpeningDate = OpeningDate;
        this.AccountName = AccountName;
        this.StartingBalance = StartingBalance;
        this.AutoRepayment = AutoRepayment;
        this.PayslipDescription = PayslipDescription;
        this.PayItemType = PayItemType;
        this.ClosingDate = ClosingDate;
        this.Archived = Archived;
        this.ModifiedAt = ModifiedAt;
        this.Modifier = Modifier;
        // A null transaction list becomes an empty list, so callers can enumerate Transactions
        // without a null check.
        this.Transactions = Transactions ?? new List<EmployeeAccountTransaction>();
    }

    /// <summary>
    /// Builds an account without transactions by passing null, which the main constructor turns
    /// into an empty list.
    /// </summary>
    public EmployeeAccount(int? AccountId, int EmployeeId, DateTime OpeningDate, string AccountName,
        decimal? StartingBalance, decimal AutoRepayment, string PayslipDescription, int PayItemType, DateTime? ClosingDate,
        bool Archived, DateTimeOffset ModifiedAt, string Modifier)
        : this(AccountId, EmployeeId, OpeningDate, AccountName, StartingBalance, AutoRepayment, PayslipDescription,
            PayItemType, ClosingDate, Archived, ModifiedAt, Modifier, null)
    {
    }


    public int? AccountId { get; init; }
    public int EmployeeId { get; init; }
    public DateTime OpeningDate { get; init; }
    public string AccountName { get; init; }
    public decimal? StartingBalance { get; init; }
    public decimal AutoRepayment { get; init; }
    public string PayslipDescription { get; init; }
    public int PayItemType { get; init; }
    public DateTime? ClosingDate { get; private set; }
    public bool Archived { get; init; }
    public DateTimeOffset ModifiedAt { get; init; }
    public string Modifier { get; init; }
    public IEnumerable<EmployeeAccountTransaction> Transactions { get; init; }

    public void Apply(EmployeeAccountClosedEvent msg)
    {
        ClosingDate = msg.ClosingDate;
    }

    public static IEnumerable<EmployeeAccount> FromTransactions(IEnumerable<EmployeeAccount> accounts,
        IEnumerable<EmployeeAccountTransaction> transactions, IEnumerable<PayslipItemType> payTypes, int employeeId)
    {
        var accountsWithTransactions = new List<EmployeeAccount>();

        foreach (var account in accounts)
        {

            // Both date bounds are inclusive, and an account with no ClosingDate is open up to
            // DateTime.MaxValue. For example, an account of type 5 opened 1 Jan and closed 31 Mar
            // takes type-5 transactions dated 1 Jan through 31 Mar. A transaction matching two
            // such accounts is added to both.
            var acctTransactions = transactions.Where(t =>
                t.PayItemType == account.PayItemType && t.TransactionDate >= account.OpeningDate &&
                t.TransactionDate <= (account.ClosingDate ?? DateTime.MaxValue));

            // A null or zero StartingBalance adds no opening entry.
            if (account.StartingBalance is { } startingBalance && startingBalance != 0)
            {
                // The opening entry has no PayslipItemId, is dated on OpeningDate and goes after
                // the matched transactions.
                var openingBalance = new EmployeeAccountTransaction(null, account.OpeningDate, account.PayItemType,
                    "Opening Balance",
                    startingBalance);

                // The with expression makes a copy carrying the new list and leaves the input
                // account unchanged.
                accountsWithTransactions.Add(account with
                {
                    Transactions = acctTransactions.Concat([openingBalance]).ToList()
                });
            }
            else
                accountsWithTransactions.Add(account with { Transactions = acctTransactions.ToList() });
        }

        // Materialised once so the leftover check below does not re-run the per-account queries.
        var allocatedTransactions =
            accountsWithTransactions.SelectMany(a => a.Transactions).ToList();
            

        // Contains uses record value equality, so a transaction equal field-for-field to an
        // allocated one also counts as allocated. Each leftover pay item type becomes one account
        // opened on its earliest transaction date. It is named after the matching pay type's
        // Description, falling back to the group's first transaction description.
        var additionalAccounts = transactions.Where(t => !allocatedTransactions.Contains(t)).ToList()
            .GroupBy(t => t.PayItemType).Select(g=>
            new EmployeeAccount(null, employeeId, g.Min(t => t.TransactionDate), payTypes.FirstOrDefault(a=>a.Id == g.Key)?.Description ?? g.First().Description,
                null, 0, null, g.Key, null, false, DateTimeOffset.Now, null, g.ToList()));
        
        // Accounts built from leftovers come after all supplied accounts in the result.
        accountsWithTransactions.AddRange(additionalAccounts);
        
        return accountsWithTransactions;
    }
}
