/*
 * An event recording that a tag number was unassigned. UnassignTagCommand.Accept creates it, and
 * Envelop wraps it with the organisation, user and station for sending.
 */
using System;
using Yummy.Types;

namespace Yummy.Work
{
    public class TagUnassignedEvent : IYummyEvent, IMessage
    {
        private readonly Guid id;

        public TagUnassignedEvent(Guid id, TagNumber tagNumber, int eventStream = 30)
        {
            this.id = id;
            this.TagNumber = tagNumber;
            EventStream = 30;
        }


        public Guid Id => id;

        public int EventStream { get; private set; }

        public TagNumber TagNumber { get; private set; }

        /// <summary>
        /// Unlike TimesheetClockedEvent.Envelop, this passes no id of its own to Envelope.Create.
        /// </summary>
        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<TagUnassignedEvent>.Create(this, orgCode, username, stationName);
        }
    }
}
