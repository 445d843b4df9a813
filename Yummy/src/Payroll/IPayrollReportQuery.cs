/*
 * Declares an async fetch of business payroll reports between two dates.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Yummy.Payroll;

public interface IPayrollReportQuery
{
    Task<IEnumerable<IBusinessPayrollReport>> GetReportsAsync(DateTime startDate, DateTime endDate);
}
