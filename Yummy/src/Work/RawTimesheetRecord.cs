/*
 * Pairs raw clock events into timesheet summaries. Consolidate groups clocks by employee, treats
 * every non-CLOCKOFF activity as a clock-on, and walks each employee's clock-ons in time order,
 * asking GetMatchingClockOff for a partner. Matched clock-offs are removed from the pool so each
 * pairs at most once, and clock-ons without a partner and left-over clock-offs become one-sided
 * summaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Employees;
using Yummy.List;

namespace Yummy.Work;

public class RawTimesheetRecord
{
    public RawTimesheetRecord(int? sequenceId, Guid timeSheetId, int employeeId, DateTime timestamp, string stationName, int activityId, double? lunchTime, bool isPiecemeal, int? locationId )
    {
        SequenceId = sequenceId;
        TimeSheetId = timeSheetId;
        EmployeeId = employeeId;
        Timestamp = timestamp;
        StationName = stationName;
        ActivityId = activityId;
        LunchTime = lunchTime;
        IsPiecemeal = isPiecemeal;
        LocationId = locationId;
    }

    public int? SequenceId { get; private set; }
    public Guid TimeSheetId { get; private set; }
    public int EmployeeId { get; private set; }
    public DateTime Timestamp { get; private set; }
    public string StationName { get; private set; }
    public int ActivityId { get; private set; }
    public double? LunchTime { get; private set; }
    public bool IsPiecemeal { get; private set; }
    public int? LocationId { get; private set; }

    /// <summary>
    /// Picks the earliest clock-off strictly after the clock-on, relying on clockOffs being sorted
    /// ascending, and refuses it if another clock-on in clockOns lies strictly between the two.
    /// Example: ons at 08:00 and 12:00 and an off at 17:00; for 08:00 the 12:00 on intervenes, so
    /// null is returned, and 12:00 later takes the 17:00 off.
    /// </summary>
    private static RawTimesheetRecord? GetMatchingClockOff(RawTimesheetRecord clockOn, IEnumerable<RawTimesheetRecord> clockOns, IEnumerable<RawTimesheetRecord> clockOffs)
    {
        if (clockOffs.Count() == 0)
        {
            return null;
        }
        var bestClockOff = clockOffs.FirstOrDefault(off => off.Timestamp > clockOn.Timestamp);
        if (bestClockOff == null)
        {
            return null;
        }
        if (clockOns.Any(a => a != clockOn && a.Timestamp > clockOn.Timestamp && a.Timestamp < bestClockOff.Timestamp))
        {
            return null;
        }
        return bestClockOff;
    }

    public static IEnumerable<TimesheetRecordSummary> Consolidate(
        IEnumerable<RawTimesheetRecord> clocks,
        IEnumerable<EmployeeSummary> employees,
        IEnumerable<TimesheetActivity> activities,
        IEnumerable<Location> locations)
    {
        // First throws if no activity has the system code CLOCKOFF, so the activity list must
        // include it.
        var clockOffActivityId = activities.First(a => a.SystemCode == "CLOCKOFF").Id;
        var unmatchedbyemployee =
            from a in clocks.ToList()
            group a by a.EmployeeId into g
            orderby g.Key
            select new { EmployeeId = g.Key, ClockOns = g.Where(a => a.ActivityId != clockOffActivityId).OrderBy(a => a.Timestamp).ToArray() };
        var summaries = new List<TimesheetRecordSummary>();
        foreach (var emp in unmatchedbyemployee)
        {
            var clockOns = new List<RawTimesheetRecord>(emp.ClockOns);
            var clockOffs = clocks.Where(a => a.ActivityId == clockOffActivityId && a.EmployeeId == emp.EmployeeId).OrderBy(a => a.Timestamp).ToList();
            foreach (var clockOn in emp.ClockOns)
            {
                var foundOff = GetMatchingClockOff(clockOn, clockOns, clockOffs);
                TimesheetRecordSummary rec;
                if (foundOff == null)
                {
                    rec = TimesheetRecordSummary.FromClockOn(clockOn, employees, activities, locations);
                }
                else
                {
                    rec = TimesheetRecordSummary.FromClockOnOff(clockOn, foundOff, employees, activities, locations);
                    // Removing the used clock-off keeps it from pairing with a later clock-on.
                    clockOffs.Remove(foundOff);
                }
                summaries.Add(rec);
                clockOns.Remove(clockOn);
            }
            //left over offs will be shown as offs with unknown start time
            var leftOvers =  clockOffs.Select(off => TimesheetRecordSummary.FromClockOff(off, employees, activities, locations));
            summaries.AddRange(leftOvers);
        }
        return summaries;
    }
}
