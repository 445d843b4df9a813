/*
 * Requests new net and empty weights for a pick record, carried as doubles, and produces the event
 * or envelope.
 */
using System;
using Yummy.Types;

namespace Yummy.Picking
{
    public class UpdatePickRecordWeightCommand : IYummyCommand, IMessage
    {
        public UpdatePickRecordWeightCommand(Guid id, Guid pickRecordGuid, double newNetWeight, double newEmptyWeight)
        {
            Id = id;
            PickRecordGuid = pickRecordGuid;
            NewNetWeight = newNetWeight;
            NewEmptyWeight = newEmptyWeight;
        }

        public Guid Id { get; private set; }

        public Guid PickRecordGuid { get; private set; }

        public double NewNetWeight { get; private set; }

        public double NewEmptyWeight { get; private set; }

        public PickRecordWeightUpdatedEvent Accept()
        {
            // Both weights go into the event as given, and the event reuses the command Id.
            return new PickRecordWeightUpdatedEvent(Id, PickRecordGuid, NewNetWeight, NewEmptyWeight);
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            // Keyed by the pick record Guid, like the other pick record updates.
            return Envelope<UpdatePickRecordWeightCommand>.Create(this, orgCode, username, stationName, PickRecordGuid);
        }
    }
}
