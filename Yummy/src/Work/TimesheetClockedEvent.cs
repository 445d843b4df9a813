/*
 * An event recording that an employee clocked onto an activity at a station. It carries the time,
 * an optional lunch, the piecework flag and an optional location. All values are fixed at
 * construction and exposed read-only, and Envelop wraps the event for sending.
 */
using System;
using Yummy.Types;

namespace Yummy.Work
{
    public class TimesheetClockedEvent : IYummyEvent, IMessage
    {
        readonly Guid id;
        readonly int employeeId;
        readonly DateTimeOffset timestamp;
        readonly string stationName;
        readonly int activityId;
        /// <summary>
        /// Nullable, so an event can carry no lunch figure at all, which is distinct from a lunch
        /// of zero.
        /// </summary>
        readonly float? lunchTime;
        readonly bool isPiecemeal;

        public TimesheetClockedEvent(Guid id, int employeeId, DateTimeOffset timestamp, string stationName, int activityId, float? lunchTime, bool isPiecemeal, int eventStream = 30, int? locationId = null)
        {
            this.id = id;
            this.employeeId = employeeId;
            this.timestamp = timestamp;
            this.stationName = stationName;
            this.activityId = activityId;
            this.lunchTime = lunchTime;
            this.isPiecemeal = isPiecemeal;
            this.EventStream = 30;
            this.LocationId = locationId;
        }

        public Guid Id => id;
        public int EmployeeId => employeeId;
        public DateTimeOffset Timestamp => timestamp;
        public string StationName => stationName;
        public int ActivityId => activityId;
        public float? LunchTime => lunchTime;
        public bool IsPiecemeal => isPiecemeal;

        public int EventStream { get; private set; }
        /// <summary>
        /// Stays null when the caller leaves out locationId.
        /// </summary>
        public int? LocationId { get; private set; }

        /// <summary>
        /// Passes the event's own id to Envelope.Create as an extra argument, which
        /// TagUnassignedEvent.Envelop does not do.
        /// </summary>
        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<TimesheetClockedEvent>.Create(this, orgCode, username, stationName, this.id);
        }
    }
}
