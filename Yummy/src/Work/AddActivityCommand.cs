/*
 * Command asking for a timesheet activity to be added. Accept turns it into an ActivityAddedEvent
 * with the same id and activity, and Envelop wraps the command itself.
 */
using ProtoBuf;
using System;
using Yummy.Types;

namespace Yummy.Work
{
    /// <summary>
    /// protobuf-net serializes every field, including the private readonly id and activity, and
    /// skips the constructor when deserializing, so values arrive straight in the fields.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllFields, SkipConstructor = true)]
    public class AddActivityCommand : IYummyCommand
    {
        private readonly Guid id;
        private readonly TimesheetActivity activity;

        public Guid Id { get => id; }
        public TimesheetActivity Activity { get => activity; }

        public AddActivityCommand(Guid id, TimesheetActivity activity)
        {
            this.id = id;
            this.activity = activity;
        }

        public ActivityAddedEvent Accept() => new(id, activity);

        public IEnvelope Envelop(string orgCode, string username, string stationName) =>
            Envelope<AddActivityCommand>.Create(this, orgCode, username, stationName);
    }
}
