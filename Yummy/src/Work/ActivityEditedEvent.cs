/*
 * Event recording that a timesheet activity was edited. It is built from both the old and the new
 * activity, but Activity exposes only the new one, next to the id it is enveloped under.
 */
using System;
using Yummy.Types;

namespace Yummy.Work
{
    public class ActivityEditedEvent : IYummyEvent
    {
        private readonly Guid id;
        private readonly TimesheetActivity oldActivity;
        private readonly TimesheetActivity newActivity;

        public int EventStream { get; private set; }

        public Guid Id { get => id; }
        /// <summary>
        /// Returns the new activity.
        /// </summary>
        public TimesheetActivity Activity { get => newActivity; }

        public ActivityEditedEvent(Guid id, TimesheetActivity oldActivity, TimesheetActivity newActivity, int eventStream = (int)EventStreams.Admin)
        {
            this.id = id;
            this.oldActivity = oldActivity;
            this.newActivity = newActivity;
            EventStream = (int)EventStreams.Admin;
        }

        /// <summary>
        /// Passes id, which EditActivityCommand.Accept copies from the command, as the last
        /// argument to Envelope.Create, so the command and its event share that value.
        /// </summary>
        public IEnvelope Envelop(string orgCode, string username, string stationName) =>
            Envelope<ActivityEditedEvent>.Create(this, orgCode, username, stationName, id);
    }
}
