/*
 * Requests a new quantity for a pick record, given as a numerator over a denominator like the fill
 * factors on pick boxes, and produces the event or envelope.
 */
using System;
using Yummy.Types;

namespace Yummy.Picking
{
    public class UpdatePickRecordQuantityCommand : IYummyCommand, IMessage
    {
        private readonly Guid id;
        private readonly Guid pickRecordGuid;
        private readonly int numerator;
        private readonly int denominator;

        public UpdatePickRecordQuantityCommand(Guid id, Guid pickRecordGuid, int numerator, int denominator)
        {
            this.id = id;
            this.pickRecordGuid = pickRecordGuid;
            this.numerator = numerator;
            // No check is made here, so a zero denominator passes straight into the event.
            this.denominator = denominator;
        }

        public Guid Id => id;

        public Guid PickRecordGuid => pickRecordGuid;

        public int Numerator => numerator;

        public int Denominator => denominator;

        public PickRecordQuantityUpdatedEvent Accept()
        {
            // Reuses the command Id as the event Id, as the employee update does.
            return new PickRecordQuantityUpdatedEvent(id, pickRecordGuid, numerator, denominator);
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<UpdatePickRecordQuantityCommand>.Create(this, orgCode, username, stationName, pickRecordGuid);
        }
    }
}
