/*
 * Command carrying a timesheet submission for a group of employees: activity, start and finish
 * times, lunch time, employee ids and an optional location. Accept turns it into a
 * TimesheetRecordsSubmittedEvent with the same values, and Envelop wraps it with organisation,
 * user and station, passing null as the final argument to Envelope.Create.
 */
using ProtoBuf;
using System.Collections.Generic;
using Yummy.Types;

namespace Yummy.Work.Timesheet
{
    /// <summary>
    /// protobuf-net serialises every field, including these private readonly ones, and creates
    /// instances without running the constructor, so a default or check added to the constructor
    /// will not apply to deserialised commands.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllFields, SkipConstructor = true)]
    public class SubmitTimesheetRecordsCommand: IYummyCommand, IMessage
    {
        private readonly System.Guid id;
        private readonly int activityId;
        private readonly System.DateTimeOffset startedAt;
        private readonly System.DateTimeOffset finishedAt;
        private readonly double lunchTime;
        private readonly IEnumerable<int> employeeIds;
        private readonly int? locationId;

        public SubmitTimesheetRecordsCommand(
            System.Guid id,
            int activityId,
            System.DateTimeOffset startedAt,
            System.DateTimeOffset finishedAt,
            double lunchTime,
            IEnumerable<int> employeeIds,
            int? locationId = null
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
        public int? LocationId => locationId  ;
        
        public Types.IEnvelope Envelop(string orgCode, string username, string stationName)
            => Types.Envelope<SubmitTimesheetRecordsCommand>.Create(this, orgCode, username, stationName, null);

        /// <summary>
        /// Copies each field across unchanged, so the resulting event carries this command's id.
        /// </summary>
        public TimesheetRecordsSubmittedEvent Accept()
        {
            return new TimesheetRecordsSubmittedEvent(
                id,
                activityId,
                startedAt,
                finishedAt,
                lunchTime,
                employeeIds,
                locationId);
        }
    }
}
