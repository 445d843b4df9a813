/*
 * Carries an id, a work date and a maximum hours value. Envelop wraps it with organisation, user
 * and station details, and Accept turns it into a matched event once the matching timesheet record
 * ids are known.
 */
using ProtoBuf;
using System;
using Yummy.Types;


namespace Yummy.Work.Timesheet
{
    /// <summary>
    /// protobuf-net serializes every field, including the private readonly ones, and skips the
    /// constructor on read, so the fields are filled in directly.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllFields, SkipConstructor = true)]
    public class MatchMidnightClockOffsCommand : IYummyCommand
    {
        private readonly Guid id;
        private readonly DateTime workDate;
        private readonly decimal maximumWorkHours;
        public MatchMidnightClockOffsCommand(Guid id, DateTime workDate, decimal maximumWorkHours)
        {
            this.id = id;
            this.workDate = workDate;
            this.maximumWorkHours = maximumWorkHours;
        }

        public int EventStream => 30;

        public Guid Id => id;

        public DateTime WorkDate => workDate;

        public decimal MaximumWorkHours => maximumWorkHours;

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {

            return Envelope<MatchMidnightClockOffsCommand>.Create(this, orgCode, username, stationName);
        }

        /// <summary>
        /// Copies the three command values unchanged and adds the given record ids.
        /// </summary>
        public MidnightClockOffsMatchedEvent Accept(int[] timesheetRecordIds)
        {
            return new MidnightClockOffsMatchedEvent(id, workDate, maximumWorkHours, timesheetRecordIds);
        }
    }
}
