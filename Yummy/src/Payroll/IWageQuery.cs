/*
 * Declares an async estimate of wages for a week as string and decimal pairs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Payroll;

public interface IWageQuery
{
    Task<IEnumerable<Tuple<string, decimal>>> GetEstimatedWagesAsync(YummyWeek week);
}
