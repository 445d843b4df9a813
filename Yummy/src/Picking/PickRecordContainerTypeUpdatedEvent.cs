/*
 * Describes a change of a pick record's unit as a serializable event holding an event id, the pick
 * record's Guid and the unit id. Envelop wraps it for sending, passing the pick record's Guid as
 * the final key argument.
 */
using System;
using ProtoBuf;
using Yummy.Types;

using Newtonsoft.Json;

namespace Yummy.Picking
{
    [ProtoContract]
    public class PickRecordContainerTypeUpdatedEvent : IYummyEvent, IStayLocal
    {
        /// <summary>
        /// Constant for the class and ignored by both the JSON and protobuf serializers, so it is
        /// not stored in the payload.
        /// </summary>
        [JsonIgnore]
        [ProtoIgnore]
        public int EventStream => 40;

        private PickRecordContainerTypeUpdatedEvent() { }
        public PickRecordContainerTypeUpdatedEvent(Guid id, Guid pickRecordGuid, int unitId)
        {
            Id = id;
            PickRecordGuid = pickRecordGuid;
            UnitId = unitId;
        }

        [ProtoMember(1)]
        public Guid Id { get; private set; }

        [ProtoMember(2)]
        public Guid PickRecordGuid { get; private set; }

        [ProtoMember(3)]
        public int UnitId { get; private set; }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<PickRecordContainerTypeUpdatedEvent>.Create(
                this, orgCode, username, stationName, PickRecordGuid);
        }
    }
}
