/*
 * Tracks an employee's clock-on and clock-off times, lunch and piecework flag for one activity,
 * and derives hours from them. GetHoursWorked builds on GetHoursClocked, so the setters for clock
 * times and lunch change both results immediately.
 */
using System;
using Yummy.Types;

namespace Yummy.Work
{
    public class WorkerTime
    {
        public int EmployeeId { get; private set; }
        public int ActivityId { get; private set; }
        public DateTime StartedAt { get; private set; }
        public bool ClockedOn { get; private set; }
        public DateTime FinishedAt { get; private set; }
        public bool ClockedOff { get; private set; }
        public decimal LunchTime { get; private set; }
        public int? TimesheetConsolidatedId { get; private set; }
        public string DivisionCode { get; private set; }
        public int? LocationId { get; private set; }

        public bool IsPiecework { get; private set; }

        public WorkerTime(int employeeId, int activityId, DateTime startedAt, bool clockedOn, DateTime finishedAt,
            bool clockedOff, decimal lunchTime, int? timesheetConsolidatedId, string divisionCode, int? locationId, bool isPiecework)
        {
            EmployeeId = employeeId;
            ActivityId = activityId;
            StartedAt = startedAt;
            ClockedOn = clockedOn;
            FinishedAt = finishedAt;
            ClockedOff = clockedOff;
            LunchTime = lunchTime;
            TimesheetConsolidatedId = timesheetConsolidatedId;
            DivisionCode = divisionCode;
            LocationId = locationId;
            IsPiecework = isPiecework;
        }

        /// <summary>
        /// Converts the elapsed TimeSpan to decimal hours without rounding. For example, 08:00 to
        /// 16:30 gives 8.5, and a FinishedAt earlier than StartedAt gives a negative value.
        /// </summary>
        public decimal GetHoursClocked() => (decimal)(FinishedAt - StartedAt).TotalHours;

        /// <summary>
        /// LunchTime is subtracted directly, so it must be in hours, and the result is clamped at
        /// zero. For example, 8.5 clocked less 0.5 lunch gives 8.0, while 0.25 clocked less 0.5
        /// gives 0 rather than -0.25.
        /// </summary>
        public decimal GetHoursWorked()
        {
            var hoursWorked = GetHoursClocked() - LunchTime;

            return hoursWorked > 0 ? hoursWorked : 0;
        }

        /// <summary>
        /// Setting the clock times does not touch ClockedOn or ClockedOff, so those flags keep
        /// their constructor values.
        /// </summary>
        public void SetClockOn(DateTime clockOn) => StartedAt = clockOn;

        public void SetClockOff(DateTime clockOff) => FinishedAt = clockOff;

        public void SetLunch(decimal lunchTime) => LunchTime = lunchTime;

        public void SetPieceworkFlag(bool isPiecework) => IsPiecework = isPiecework;
    }
}
