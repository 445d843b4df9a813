/*
 * Describes a change of the employee on a pick record as a serializable event holding an event id,
 * the pick record's Guid and the employee id, and wraps itself in an envelope keyed by that Guid.
 */
using System;
using ProtoBuf;
using Yummy.Types;

using Newtonsoft.Json;

namespace Yummy.Picking
{
    [ProtoContract]
    public class PickRecordEmployeeUpdatedEvent : IYummyEvent, IStayLocal
    {
        [JsonIgnore]
        [ProtoIgnore]
        public int EventStream => 40;

        private PickRecordEmployeeUpdatedEvent() { }
        public PickRecordEmployeeUpdatedEvent(Guid id, Guid pickRecordGuid, int employeeId)
        {
            Id = id;
            PickRecordGuid = pickRecordGuid;
            EmployeeId = employeeId;
        }


        /// <summary>
        /// Field numbers 1 to 3 fix each value's place in the protobuf encoding; renumbering them
        /// makes events already encoded unreadable.
        /// </summary>
        [ProtoMember(1)]
        public Guid Id { get; private set; }

        [ProtoMember(2)]
        public Guid PickRecordGuid { get; private set; }

        [ProtoMember(3)]
        public int EmployeeId { get; private set; }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<PickRecordEmployeeUpdatedEvent>.Create(
                this, orgCode, username, stationName, PickRecordGuid);
        }
    }
}
