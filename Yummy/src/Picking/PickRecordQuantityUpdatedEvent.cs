/*
 * Describes a new quantity on a pick record as a serializable event, keeping the quantity as a
 * separate numerator and denominator rather than one number. Envelop wraps it in an envelope keyed
 * by the pick record's Guid.
 */
using System;
using ProtoBuf;
using Yummy.Types;

using Newtonsoft.Json;

namespace Yummy.Picking
{
    [ProtoContract]
    public class PickRecordQuantityUpdatedEvent : IYummyEvent, IStayLocal
    {
        [JsonIgnore]
        [ProtoIgnore]
        public int EventStream => 40;

        /// <summary>
        /// Lets a serializer create an empty instance that the private setters then fill; other
        /// code must use the public constructor.
        /// </summary>
        private PickRecordQuantityUpdatedEvent() { }

        public PickRecordQuantityUpdatedEvent(Guid id, Guid pickRecordGuid, int numerator, int denominator)
        {
            Id = id;
            PickRecordGuid = pickRecordGuid;
            Numerator = numerator;
            Denominator = denominator;
        }

        [ProtoMember(1)]
        public Guid Id { get; private set; }

        [ProtoMember(2)]
        public Guid PickRecordGuid { get; private set; }

        [ProtoMember(3)]
        public int Numerator { get; private set; }

        [ProtoMember(4)]
        public int Denominator { get; private set; }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<PickRecordQuantityUpdatedEvent>.Create(
                this, orgCode, username, stationName, PickRecordGuid);
        }
    }
}
