/*
 * Lists the payslip item types read through the payslip query. The base page's load clears the
 * list first and catches the exception raised here.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Payroll;
using Yummy.Types;

namespace ZensaRix.Setup
{
    /// <summary>Setup page listing the payslip item (pay) types.</summary>
    public class PayTypeSetupVM : SetupListPage<PayslipItemType>
    {
        private readonly IPayslipQuery payslipQuery;

        public PayTypeSetupVM(IPayslipQuery payslipQuery, IMessageStream messageStream) : base("Pay types")
            => this.payslipQuery = payslipQuery;

        protected override async Task<IEnumerable<PayslipItemType>> QueryAsync()
        {
            var result = await payslipQuery.GetPayslipItemTypes();
            // A failed query result becomes an exception carrying its message, which the base load
            // shows as "Fetching data failed: …".
            if (!result.Success) throw new Exception(result.Message);
            return result.Result;
        }
    }
}
