/*
 * A command to unassign a tag number. Accept turns it into a TagUnassignedEvent that reuses the
 * command's id and tag, and Envelop wraps the command for sending.
 */
using System;
using Yummy.Types;

namespace Yummy.Work
{
    public class UnassignTagCommand : IYummyCommand, IMessage
    {
        private readonly Guid id;

        public UnassignTagCommand(Guid id, TagNumber tagNumber)
        {
            this.id = id;
            this.TagNumber = tagNumber;
        }

        public Guid Id => id;

        public TagNumber TagNumber { get; private set; }

        public TagUnassignedEvent Accept()
        {
            return new TagUnassignedEvent(id, this.TagNumber, 30);
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<UnassignTagCommand>.Create(this, orgCode, username, stationName);
        }
    }
}
