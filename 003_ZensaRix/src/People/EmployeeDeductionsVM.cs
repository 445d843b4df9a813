using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Employees;
using Yummy.Payroll;
using Yummy.Types;

namespace ZensaRix.People
{
    /// <summary>
    /// The deduction accounts (advances, rent, and the like repaid from pay) of the employee shown in
    /// the employee editor.
    /// </summary>
    public class EmployeeDeductionsVM : BindableBase
    {
        private readonly IEmployeeQuery employeeQuery;
        private int? employeeId;

        public EmployeeDeductionsVM(IEmployeeQuery employeeQuery, IPayslipQuery payslipQuery, IMessageStream messageStream)
        {
            this.employeeQuery = employeeQuery;
        }

        public ObservableCollection<EmployeeAccount> Accounts { get; } = new ObservableCollection<EmployeeAccount>();

        private string message;
        public string Message { get => message; set { message = value; RaisePropertyChanged(); } }

        public async Task Load(int employeeId)
        {
            this.employeeId = employeeId;
            Accounts.Clear();
            var result = await employeeQuery.GetAccounts(employeeId);
            // A later Load or Clear while this one waited wins.
            if (this.employeeId != employeeId)
                return;
            if (!result.Success)
            {
                Message = result.Message;
                return;
            }
            foreach (var a in result.Result.OrderBy(a => a.Archived).ThenBy(a => a.OpeningDate))
                Accounts.Add(a);
            Message = Accounts.Count == 0 ? "No deduction accounts" : null;
        }

        public void Clear()
        {
            employeeId = null;
            Accounts.Clear();
            Message = null;
        }
    }
}
