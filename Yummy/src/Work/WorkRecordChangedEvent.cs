using ProtoBuf;
using System;
using Yummy.Types;

namespace Yummy.Work
{
    /// <summary>
    /// Immutable event describing a change to one work entry; all state is fixed at construction,
    /// so a further change needs a new instance rather than a mutation.
    /// </summary>
    public class WorkRecordChangedEvent : IYummyEvent
    {
        readonly Guid id;
        readonly int timesheetRecordId;
        /// <summary>
        /// Both times are nullable, so an entry may be sent with either end still unset.
        /// </summary>
        readonly DateTime? startTime;
        readonly DateTime? finishTime;
        /// <summary>
        /// Not nullable: a zero here cannot be told apart from an unset break.
        /// </summary>
        readonly float lunchTime;
        readonly int activityId;
        readonly int? locationId;

        public WorkRecordChangedEvent(
            Guid id,
            int timesheetRecordId,
            DateTime? startTime,
            DateTime? finishTime,
            float lunchTime,
            int activityId,
            int? locationId)
        {
            this.id = id;
            this.timesheetRecordId = timesheetRecordId;
            this.startTime = startTime;
            this.finishTime = finishTime;
            this.lunchTime = lunchTime;
            this.activityId = activityId;
            this.locationId = locationId;
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            // Wraps this instance with the organisation, user and station it was sent from.
            return Envelope<WorkRecordChangedEvent>.Create(
                this,
                orgCode,
                username,
                stationName);
        }
        /// <summary>
        /// Fixed channel number shared by every instance; changing it moves these events to a
        /// different stream for every reader.
        /// </summary>
        public int EventStream => 30;

        /// <summary>
        /// The local ID of the Work Record
        /// </summary>
        public Guid Id => id;

        /// <summary>
        /// The Timesheet Record that the work record belongs to.
        /// </summary>
        public int TimesheetRecordId => timesheetRecordId;

        /// <summary>
        /// Start Time of work record
        /// </summary>
        public DateTime? StartTime => startTime;

        /// <summary>
        /// Finish Time of work record
        /// </summary>
        public DateTime? FinishTime => finishTime;

        /// <summary>
        /// Lunch time taken during work record
        /// </summary>
        public float LunchTime => lunchTime;

        /// <summary>
        /// Activity performed during work record
        /// </summary>
        public int ActivityId => activityId;

        /// <summary>
        /// Work location
        /// </summary>
        public int? LocationId => locationId;
    }
}
