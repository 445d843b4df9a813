/*
 * Describes new net and empty weights for a pick record as a serializable event, storing both
 * values exactly as passed in. Envelop wraps it in an envelope keyed by the pick record's Guid,
 * like the other pick record events.
 */
using System;
using ProtoBuf;
using Yummy.Types;

using Newtonsoft.Json;

namespace Yummy.Picking
{
    [ProtoContract]
    public class PickRecordWeightUpdatedEvent : IYummyEvent, IStayLocal
    {
        [JsonIgnore]
        [ProtoIgnore]
        public int EventStream => 40;

        private PickRecordWeightUpdatedEvent() { }

        /// <summary>
        /// Both weights are taken as given; nothing here derives one from the other or checks their
        /// range.
        /// </summary>
        public PickRecordWeightUpdatedEvent(Guid id, Guid pickRecordGuid, double newNetWeight, double newEmptyWeight)
        {
            Id = id;
            PickRecordGuid = pickRecordGuid;
            NewNetWeight = newNetWeight;
            NewEmptyWeight = newEmptyWeight;
        }

        [ProtoMember(1)]
        public Guid Id { get; private set; }

        [ProtoMember(2)]
        public Guid PickRecordGuid { get; private set; }

        [ProtoMember(3)]
        public double NewNetWeight { get; private set; }

        [ProtoMember(4)]
        public double NewEmptyWeight { get; private set; }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<PickRecordWeightUpdatedEvent>.Create(
                this, orgCode, username, stationName, PickRecordGuid);
        }
    }
}
