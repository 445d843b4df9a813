/*
 * Event recording that a timesheet activity was deleted. It holds the removed activity and the
 * identifier it is enveloped under.
 */
using System;
using Yummy.Types;

namespace Yummy.Work
{
    public class ActivityDeletedEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly TimesheetActivity activity;

        public int EventStream { get; private set; }

        public Guid Id { get => id; }
        public TimesheetActivity Activity { get => activity; }

        public ActivityDeletedEvent(Guid id, TimesheetActivity activity, int eventStream = (int)EventStreams.Admin)
        {
            this.id = id;
            this.activity = activity;
            EventStream = (int)EventStreams.Admin;
        }

        /// <summary>
        /// Unlike DeleteActivityCommand.Envelop, this passes the event's id as the last argument to
        /// Envelope.Create.
        /// </summary>
        public IEnvelope Envelop(string orgCode, string username, string stationName) =>
            Envelope<ActivityDeletedEvent>.Create(this, orgCode, username, stationName, id);
    }
}
