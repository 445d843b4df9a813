/*
 * A single clock-on/clock-off record for one employee and activity, serialized with explicit
 * protobuf member numbers. Hours are worked out on each read from the start, finish and lunch
 * values. The Apply methods change the record in response to events. Each first checks that the
 * event targets this record's TimesheetConsolidatedId and throws ArgumentException if it does not.
 * TimesheetRecordGroup sums these records and spreads lunch back onto them through SetLunch.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Types;

namespace Yummy.Work
{
    [ProtoContract]
    public class TimesheetRecord : ITimesheetRecord
    {
        /// <summary>
        /// Parameterless constructor for protobuf-net, which fills the private setters during
        /// deserialization.
        /// </summary>
        private TimesheetRecord()
        { }

        public TimesheetRecord(int timesheetConsolidatedId, int employeeId, int activityId, DateTimeOffset? startedAt, DateTimeOffset? finishedAt, float lunchTime, bool isPiecework, int? payslipId, DateTimeOffset? editedOn, string editedBy, string editReason, bool deleted, string station, int? locationId, int? sessionId)
        {
            TimesheetConsolidatedId = timesheetConsolidatedId;
            EmployeeId = employeeId;
            ActivityId = activityId;
            StartedAt = startedAt;
            FinishedAt = finishedAt;
            LunchTime = lunchTime;
            IsPiecework = isPiecework;
            PayslipId = payslipId;
            EditedOn = editedOn;
            EditedBy = editedBy;
            EditReason = editReason;
            Deleted = deleted;
            Station = station;
            LocationId = locationId;
            SessionId = sessionId;
        }

        /// <summary>
        /// Member numbers identify the fields in stored and sent data, so existing numbers must not
        /// be changed or reused.
        /// </summary>
        [ProtoMember(1)]
        public int TimesheetConsolidatedId { get; private set; }

        [ProtoMember(2)]
        public int EmployeeId { get; private set; }

        [ProtoMember(3)]
        public int ActivityId { get; private set; }

        [ProtoMember(4)]
        public DateTimeOffset? StartedAt { get; private set; }

        [ProtoMember(5)]
        public DateTimeOffset? FinishedAt { get; private set; }

        [ProtoMember(6)]
        public float LunchTime { get; private set; }

        [ProtoMember(7)]
        public bool IsPiecework { get; private set; }

        [ProtoMember(8)]
        public int? PayslipId { get; private set; }

        [ProtoMember(9)]
        public DateTimeOffset? EditedOn { get; private set; }

        [ProtoMember(10)]
        public string EditedBy { get; private set; }

        [ProtoMember(11)]
        public string EditReason { get; private set; }

        [ProtoMember(12)]
        public bool Deleted { get; private set; }

        [ProtoMember(13)]
        public string Station { get; private set; }

        [ProtoMember(14)]
        public int? LocationId { get; private set; }

        [ProtoMember(15)]
        public int? SessionId { get; private set; }

        /// <summary>
        /// Zero unless both ends are set. For example, a start at 08:00 and a finish at 12:30 on
        /// the same offset give 4.5.
        /// </summary>
        public double HoursClocked
        {
            get
            {
                if (!FinishedAt.HasValue || !StartedAt.HasValue)
                    return 0;

                return (FinishedAt.Value - StartedAt.Value).TotalHours;
            }
        }

        /// <summary>
        /// Clocked hours minus lunch, clamped at zero. For example, 4.5 clocked with 0.5 lunch
        /// gives 4.0, while 0.25 clocked with 0.5 lunch gives 0 rather than a negative number.
        /// </summary>
        public double HoursWorked
        {
            get
            {
                return HoursClocked - LunchTime <= 0 ? 0 : HoursClocked - LunchTime;
            }
        }

        /// <summary>
        /// Record can denote a unix timestamp - in which case the Date property has the time component stripped: date friendly.
        /// </summary>
        public DateTime WorkDate
        {
            // Uses the start's calendar date in its own offset, with kind Unspecified. Without a
            // start it falls back to the finish date, and with neither it returns the default
            // date, DateTime.MinValue.
            get
            {
                if (StartedAt.HasValue)
                    return new DateTime(StartedAt.Value.Date.Ticks, DateTimeKind.Unspecified);

                return FinishedAt.GetValueOrDefault().Date;
            }
        }

        /// <summary>
        /// No range check. TimesheetRecordGroup depends on setting 0 here to clear lunch on other
        /// records.
        /// </summary>
        public void SetLunch(float lunchTime) { this.LunchTime = lunchTime; }

        /// <summary>
        /// Overwrites the times, lunch, activity and location from the event. Piecework, session
        /// and the edit fields are left unchanged.
        /// </summary>
        public void Apply(WorkRecordChangedEvent cmd)
        {
            if (cmd.TimesheetRecordId != TimesheetConsolidatedId)
                throw new ArgumentException("Wrong timesheet record");

            StartedAt = cmd.StartTime;
            FinishedAt = cmd.FinishTime;
            LunchTime = cmd.LunchTime;
            ActivityId = cmd.ActivityId;
            LocationId = cmd.LocationId;
        }

        public void Apply(WorkRecordDeletedEvent cmd)
        {
            if (cmd.TimesheetRecordId != TimesheetConsolidatedId)
                throw new ArgumentException("Wrong timesheet record");

            this.Deleted = true;
        }

        /// <summary>
        /// Matches when this record's id appears anywhere in the event's RecordIds, so one event
        /// can flip the flag on many records.
        /// </summary>
        public void Apply(TimesheetPieceworkFlagFlippedEvent msg)
        {
            if (!msg.RecordIds.Contains(TimesheetConsolidatedId))
                throw new ArgumentException("Wrong timesheet record");

            this.IsPiecework = msg.IsPiecework;
        }


        /// <summary>
        /// Links the record to a session and replaces its activity and location with the event's
        /// values.
        /// </summary>
        public void Apply(TimeLinkedToSessionEvent cmd)
        {
            if (cmd.TimesheetConsolidatedId != TimesheetConsolidatedId)
                throw new ArgumentException("Wrong timesheet record");

            this.ActivityId = cmd.ActivityId;
            this.LocationId = cmd.LocationId;
            this.SessionId = cmd.SessionId;
        }
    }
}
