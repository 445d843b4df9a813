/*
 * Event recording that a timesheet activity was added. It carries an identifier and the activity,
 * and it wraps itself in an envelope that is created with that identifier.
 */
using System;
using Yummy.Types;

namespace Yummy.Work
{
    public class ActivityAddedEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly TimesheetActivity activity;

        public int EventStream { get; private set; }

        public Guid Id { get => id; }
        public TimesheetActivity Activity { get => activity; }

        public ActivityAddedEvent(Guid id, TimesheetActivity activity, int eventStream = (int)EventStreams.Admin)
        {
            this.id = id;
            this.activity = activity;
            EventStream = (int)EventStreams.Admin;
        }

        /// <summary>
        /// Passes id as the last argument to Envelope.Create, which AddActivityCommand.Envelop does
        /// not do for the command.
        /// </summary>
        public IEnvelope Envelop(string orgCode, string username, string stationName) =>
            Envelope<ActivityAddedEvent>.Create(this, orgCode, username, stationName, id);
    }
}
