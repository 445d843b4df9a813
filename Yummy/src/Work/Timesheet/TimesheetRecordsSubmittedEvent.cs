/*
 * Event recording that timesheet records were submitted. It mirrors the fields of
 * SubmitTimesheetRecordsCommand and is the type that command's Accept returns. It reports event
 * stream 30 and wraps itself in an envelope with organisation, user and station, passing null as
 * the final Envelope.Create argument.
 */
using System.Collections.Generic;
using Yummy.Types;

namespace Yummy.Work.Timesheet
{
    public class TimesheetRecordsSubmittedEvent: IYummyEvent, IMessage
    {
        private readonly System.Guid id;
        private readonly int activityId;
        private readonly System.DateTimeOffset startedAt;
        private readonly System.DateTimeOffset finishedAt;
        private readonly double lunchTime;
        private readonly IEnumerable<int> employeeIds;
        private readonly int? locationId;

        /// <summary>
        /// Unlike the command's constructor, locationId has no default here, so every caller must
        /// pass it explicitly, using null when no location applies.
        /// </summary>
        public TimesheetRecordsSubmittedEvent(
            System.Guid id,
            int activityId,
            System.DateTimeOffset startedAt,
            System.DateTimeOffset finishedAt,
            double lunchTime,
            IEnumerable<int> employeeIds,
            int? locationId
        ) {
            this.id = id;
            this.activityId = activityId;
            this.startedAt = startedAt;
            this.finishedAt = finishedAt;
            this.lunchTime = lunchTime;
            this.employeeIds = employeeIds;
            this.locationId = locationId;
        }

        public int EventStream => 30;
        public System.Guid Id => this.id;
        public int ActivityId => activityId;
        public System.DateTimeOffset StartedAt => startedAt;
        public System.DateTimeOffset FinishedAt => finishedAt;
        public double LunchTime => lunchTime;
        public IEnumerable<int> EmployeeIds => employeeIds;
        public int? LocationId => locationId;

        public Types.IEnvelope Envelop(string orgCode, string username, string stationName)
            => Types.Envelope<TimesheetRecordsSubmittedEvent>.Create(this, orgCode, username, stationName, null);
    }
}
