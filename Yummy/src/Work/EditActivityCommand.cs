/*
 * Command asking for a timesheet activity to be replaced. It holds both the old and the new
 * version, and Accept passes both, with the same id, to a new ActivityEditedEvent.
 */
using ProtoBuf;
using System;
using Yummy.Types;

namespace Yummy.Work
{
    /// <summary>
    /// protobuf-net writes every field, private readonly ones included, and bypasses the
    /// constructor on read, so a deserialized command gets id, oldActivity and newActivity straight
    /// from the data.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllFields, SkipConstructor = true)]
    public class EditActivityCommand : IYummyCommand
    {
        private readonly Guid id;
        private readonly TimesheetActivity oldActivity;
        private readonly TimesheetActivity newActivity;

        public Guid Id { get => id; }
        public TimesheetActivity OldActivity { get => oldActivity; }
        public TimesheetActivity NewActivity { get => newActivity; }

        public EditActivityCommand(Guid id, TimesheetActivity oldActivity, TimesheetActivity newActivity)
        {
            this.id = id;
            this.oldActivity = oldActivity;
            this.newActivity = newActivity;
        }

        public ActivityEditedEvent Accept() => new(id, oldActivity, newActivity);

        public IEnvelope Envelop(string orgCode, string username, string stationName) =>
            Envelope<EditActivityCommand>.Create(this, orgCode, username, stationName);
    }
}
