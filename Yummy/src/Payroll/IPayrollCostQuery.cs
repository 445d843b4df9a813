/*
 * Declares async reads of payroll costs between two dates, grouped either by pay period or by day.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Yummy.Payroll;


public interface IPayrollCostQuery
{
    Task<IEnumerable<PayrollCosts>> GetPayPeriodsAsync(DateTime startDate, DateTime endDate);

    Task<IEnumerable<PayrollCosts>> GetDailyAsync(DateTime startDate, DateTime endDate);
}
