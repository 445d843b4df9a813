/*
 * Declares an async report of accumulated hours as of a date, given an hour limit and days per
 * period.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Employees;

public interface IEmployeeReportQuery
{
    Task<ResultMessage<IEnumerable<AccumulatedHoursRecord>>> GetAccumulatedHoursAsync(DateTime asOfDate, int hourLimit, int daysInPeriod);
}
