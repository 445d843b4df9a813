/*
 * Each WorkDetails is one work record: a date, employee, activity, division, optional location, a
 * set of unit tuples and hours. Each static Collapse method merges records by grouping on every
 * identifying field but one, and gives that field one fixed value in every output record. Inside a
 * group, units with the same key are merged and their counts summed, and hours are summed.
 * Collapse chains the period, employee and rate steps according to its flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Yummy.Work;

public class WorkDetails(
    DateTime workDate,
    int employeeId,
    int activityId,
    string divisionCode,
    int? locationId,
    (string UnitName, string UnitMeasure, decimal UnitCount, decimal? Rate)[] units,
    decimal hours
)
{
    public DateTime WorkDate { get; private set; } = workDate;
    public int EmployeeId { get; private set; } = employeeId;
    public int ActivityId { get; private set; } = activityId;        
    public string DivisionCode { get; private set; } = divisionCode;
    public int? LocationId { get; private set; } = locationId;
    public (string UnitName, string UnitMeasure, decimal UnitCount, decimal? Rate)[] Units { get; private set; } = units;
    public decimal Hours { get; } = hours;

    public static IEnumerable<WorkDetails> CollapsePeriod(IEnumerable<WorkDetails> work)
    {
        // Returns early because Min over an empty sequence of DateTime throws.
        if(work.Count() == 0) return [];

        // Every group gets the earliest date of the whole input, not its own earliest date.
        // Records on day 3 and day 5 for the same employee, activity, division and location become
        // one record dated day 3, or day 1 if any other input record falls on day 1.
        var periodStart = work.Min(a => a.WorkDate);

        return work.GroupBy(a => new { a.EmployeeId, a.ActivityId, a.DivisionCode, a.LocationId })
            .Select(g =>
            {
                // Units merge only when name, measure and rate all match. (X, hr, 2, 10) and (X,
                // hr, 3, 10) become (X, hr, 5, 10), while a rate of 12 would stay a separate
                // tuple.
                var units = g.SelectMany(a => a.Units).GroupBy(a => new { a.UnitName, a.UnitMeasure, a.Rate })
                    .Select(a => (a.Key.UnitName, a.Key.UnitMeasure, a.Sum(b => b.UnitCount), a.Key.Rate));

                return new WorkDetails(periodStart, g.Key.EmployeeId, g.Key.ActivityId, g.Key.DivisionCode, g.Key.LocationId, [.. units], g.Sum(a => a.Hours));
            });
    }

    public static IEnumerable<WorkDetails> CollapseEmployeeId(IEnumerable<WorkDetails> work)
    {
        // Employee 0 marks a record that combines all employees sharing the same date, activity,
        // division and location.
        var employeeId = 0;

        return work.GroupBy(a => new { a.WorkDate, a.ActivityId, a.DivisionCode, a.LocationId })
            .Select(g =>
            {
                var units = g.SelectMany(a => a.Units).GroupBy(a => new { a.UnitName, a.UnitMeasure, a.Rate })
                    .Select(a => (a.Key.UnitName, a.Key.UnitMeasure, a.Sum(b => b.UnitCount), a.Key.Rate));

                return new WorkDetails(g.Key.WorkDate, employeeId, g.Key.ActivityId, g.Key.DivisionCode, g.Key.LocationId, [.. units], g.Sum(a => a.Hours));
            });
    }

    public static IEnumerable<WorkDetails> CollapseRate(IEnumerable<WorkDetails> work)
    {
        var rate = (decimal?)null;

        return work.GroupBy(a => new { a.WorkDate, a.EmployeeId, a.ActivityId, a.DivisionCode, a.LocationId })
            .Select(g =>
            {
                // Rate is left out of the unit key, so (X, hr, 2, 10) and (X, hr, 3, 12) become
                // (X, hr, 5, null).
                var units = g.SelectMany(a => a.Units).GroupBy(a => new { a.UnitName, a.UnitMeasure })
                    .Select(a => (a.Key.UnitName, a.Key.UnitMeasure, a.Sum(b => b.UnitCount), rate));

                return new WorkDetails(g.Key.WorkDate, g.Key.EmployeeId, g.Key.ActivityId, g.Key.DivisionCode, g.Key.LocationId, [.. units], g.Sum(a => a.Hours));
            });
    }

    public static IEnumerable<WorkDetails> CollapseLocation(IEnumerable<WorkDetails> work)
    {
        var locationId = (int?)null;

        // Location is left out of the key, and every output record gets a null location.
        return work.GroupBy(a => new { a.WorkDate, a.EmployeeId, a.ActivityId, a.DivisionCode })
            .Select(g =>
            {
                var units = g.SelectMany(a => a.Units).GroupBy(a => new { a.UnitName, a.UnitMeasure, a.Rate })
                    .Select(a => (a.Key.UnitName, a.Key.UnitMeasure, a.Sum(b => b.UnitCount), a.Key.Rate));

                return new WorkDetails(g.Key.WorkDate, g.Key.EmployeeId, g.Key.ActivityId, g.Key.DivisionCode, locationId, [.. units], g.Sum(a => a.Hours));
            });
    }

    public static IEnumerable<WorkDetails> CollapseActivity(IEnumerable<WorkDetails> work)
    {
        var activityId = 0;

        // Activity is left out of the key, and output records use activity 0.
        return work.GroupBy(a => new { a.WorkDate, a.EmployeeId, a.LocationId, a.DivisionCode })
            .Select(g =>
            {
                var units = g.SelectMany(a => a.Units).GroupBy(a => new { a.UnitName, a.UnitMeasure, a.Rate })
                    .Select(a => (a.Key.UnitName, a.Key.UnitMeasure, a.Sum(b => b.UnitCount), a.Key.Rate));

                return new WorkDetails(g.Key.WorkDate, g.Key.EmployeeId, activityId, g.Key.DivisionCode, g.Key.LocationId, [.. units], g.Sum(a => a.Hours));
            });
    }

    public static IEnumerable<WorkDetails> Collapse(IEnumerable<WorkDetails> work, bool collapsePeriod, bool collapseEmployeeId, bool collapseRate)
    {
        // The period step runs first, so the later steps group on the single shared period-start
        // date rather than on the individual days.
        var workStart = collapsePeriod ? CollapsePeriod(work) : work;

        var workEmployeeId = collapseEmployeeId ? CollapseEmployeeId(workStart) : workStart;

        return collapseRate ? CollapseRate(workEmployeeId) : workEmployeeId;
    }
}
