/*
 * Command asking for a timesheet activity to be deleted. Accept yields an ActivityDeletedEvent
 * carrying the same id and activity.
 */
using System;
using Yummy.Types;

namespace Yummy.Work
{
    public class DeleteActivityCommand : IYummyCommand
    {
        private readonly Guid id;
        private readonly TimesheetActivity activity;

        public Guid Id { get => id; }
        public TimesheetActivity Activity { get => activity; }

        public DeleteActivityCommand(Guid id, TimesheetActivity activity)
        {
            this.id = id;
            this.activity = activity;
        }

        public ActivityDeletedEvent Accept() => new(id, activity);

        /// <summary>
        /// Envelopes the command without the extra id argument that ActivityDeletedEvent.Envelop
        /// passes to Envelope.Create.
        /// </summary>
        public IEnvelope Envelop(string orgCode, string username, string stationName) =>
            Envelope<DeleteActivityCommand>.Create(this, orgCode, username, stationName);
    }
}
