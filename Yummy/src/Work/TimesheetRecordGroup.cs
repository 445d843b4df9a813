/*
 * Combines timesheet records that share a work date, employee and activity into one group, with
 * their clocked hours and lunch summed. It can also spread a new lunch value back onto the member
 * records. The group holds the same TimesheetRecord instances it was built from, so SetLunch
 * changes them in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Yummy.Work
{
    public class TimesheetRecordGroup : ITimesheetRecord
    {
        readonly TimesheetRecord[] records;
        readonly DateTime workDate;
        readonly int employeeId;
        readonly int activityId;
        readonly double hoursClocked;
        float lunchTime;

        public TimesheetRecordGroup(TimesheetRecord[] records, DateTime workDate, int employeeId, int activityId, double hoursClocked, float lunchTime)
        {
            this.records = records;
            this.workDate = workDate;
            this.employeeId = employeeId;
            this.activityId = activityId;
            this.hoursClocked = hoursClocked;
            this.lunchTime = lunchTime;
        }

        public TimesheetRecord[] Records => records;
        public DateTime WorkDate => workDate;
        public int EmployeeId => employeeId;
        public int ActivityId => activityId;
        public double HoursClocked => hoursClocked;
        public float LunchTime => lunchTime;
        /// <summary>
        /// Not clamped at zero, unlike TimesheetRecord.HoursWorked.
        /// </summary>
        public double HoursWorked => hoursClocked - lunchTime;

        /// <summary>
        /// Ignored when the lunch is not smaller than the total clocked hours. Otherwise the whole
        /// lunch goes on the longest record and the others get 0. If even the longest record is not
        /// longer than the lunch, every record and the group get 0. For example, records of 3h and
        /// 2h with a lunch of 2.5 put 2.5 on the 3h record. A lunch of 3.5 passes the check against
        /// the 5h total but then sets everything to zero.
        /// </summary>
        public void SetLunch(float lunch)
        {
            if (this.hoursClocked <= lunch)
                return;

            lunchTime = lunch;

            if (records.Length == 1)
            {
                records.First().SetLunch(lunchTime);
                return;
            }

            var record = records.OrderByDescending(a => a.HoursClocked).First();
            if (record.HoursClocked > lunchTime)
            {
                record.SetLunch(lunchTime);
                for (int i = 0; i < records.Length; ++i)
                {
                    if (records[i].TimesheetConsolidatedId != record.TimesheetConsolidatedId)
                        records[i].SetLunch(0);
                }
            }
            else
            {
                for (int i = 0; i < records.Length; ++i)
                {
                    records[i].SetLunch(0);
                }
                lunchTime = 0;
            }
        }

        public static TimesheetRecordGroup[] GroupTimesheetRecords(IEnumerable<TimesheetRecord> records)
        {
            return records.GroupBy(r => new
            {
                WorkDate = r.WorkDate,
                EmployeeId = r.EmployeeId,
                ActivityId = r.ActivityId
            })
            .Select(grp => new TimesheetRecordGroup(grp.ToArray(), grp.Key.WorkDate, grp.Key.EmployeeId, grp.Key.ActivityId, grp.Sum(a=> a.HoursClocked), grp.Sum(a=> a.LunchTime))).ToArray();
        }
    }
}
