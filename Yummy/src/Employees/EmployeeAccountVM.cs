/*
 * Wraps an employee account and a list of payslip item types to give display values: a name, the
 * latest transaction date, the summed balance, and closed and virtual flags. Apply passes a
 * closing event to the account and then raises a change notice for Closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Yummy.Payroll;
using Yummy.Types;

namespace Yummy.Employees
{
    public class EmployeeAccountVM : BindableBase
    {
        private EmployeeAccount account;
        private IEnumerable<PayslipItemType> types;

        public EmployeeAccountVM(EmployeeAccount account, IEnumerable<PayslipItemType> types)
        {
            this.account = account;
            this.types = types;
        }
        public EmployeeAccount Account => account;

        /// <summary>
        /// When the account has no name, uses the description of the first type whose Id matches
        /// PayItemType, or null if none matches.
        /// </summary>
        public string Name => account.AccountName ?? PayItemTypeName;

        public string? PayItemTypeName => types.FirstOrDefault(a => a.Id == account.PayItemType)?.Description;

        /// <summary>
        /// Null when there are no transactions, since Max on an empty sequence would throw.
        /// </summary>
        public DateTime? LastPayment => account.Transactions.Count() > 0 ?
            account.Transactions.Max(a => a.TransactionDate) :
            default(DateTime?);

        public decimal Balance => account.Transactions.Sum(t => t.Amount);

        public bool Closed => account.ClosingDate.HasValue;
        public bool IsVirtual => !account.AccountId.HasValue;

        public void Apply(EmployeeAccountClosedEvent msg)
        {
            account.Apply(msg);
            RaisePropertyChanged("Closed");
        }
    }
}
