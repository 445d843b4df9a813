/*
 * Records a midnight clock-off match produced by the command's Accept: its id, work date, hours
 * limit and matched timesheet record ids. Envelop wraps it with organisation, user and station
 * details.
 */
using System;
using Yummy.Types;


namespace Yummy.Work.Timesheet
{
    public class MidnightClockOffsMatchedEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly DateTime workDate;
        private readonly decimal maximumWorkHours;
        /// <summary>
        /// Keeps the very array passed to the constructor, so later changes the caller makes to it
        /// show through TimesheetRecordIds.
        /// </summary>
        private readonly int[] timesheetRecordIds;
        public MidnightClockOffsMatchedEvent(Guid id, DateTime workDate, decimal maximumWorkHours, int[] timesheetRecordIds)
        {
            this.id = id;
            this.workDate = workDate;
            this.maximumWorkHours = maximumWorkHours;
            this.timesheetRecordIds = timesheetRecordIds;
        }

        /// <summary>
        /// Uses the same stream number, 30, as the command that creates it.
        /// </summary>
        public int EventStream => 30;

        public Guid Id => id;

        public DateTime WorkDate => workDate;

        public decimal MaximumWorkHours => maximumWorkHours;

        public int[] TimesheetRecordIds => timesheetRecordIds;

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<MidnightClockOffsMatchedEvent>.Create(this, orgCode, username, stationName);
        }
    }
}
