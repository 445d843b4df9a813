/*
 * Event recording a pick record's new block, with optional row and cell, serialized with
 * protobuf-net; Envelop passes the record's Guid as the last argument to Envelope.Create.
 */
using ProtoBuf;
using Yummy.Types;

namespace Yummy.Picking
{
    [ProtoContract]
    public class PickRecordBlockComboUpdatedEvent : IYummyEvent, IStayLocal
    {
        /// <summary>
        /// Parameterless constructor for deserializers; the public one sets all five values.
        /// </summary>
        private PickRecordBlockComboUpdatedEvent() { }
        public PickRecordBlockComboUpdatedEvent(Guid id, Guid pickRecordGuid, int blockId, int? rowId, int? cellId)
        {
            Id = id;
            PickRecordGuid = pickRecordGuid;
            BlockId = blockId;
            RowId = rowId;
            CellId = cellId;
        }

        [ProtoIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public int EventStream => 40;

        [ProtoMember(1)]
        public Guid Id { get; }

        [ProtoMember(2)]
        public Guid PickRecordGuid { get; }

        [ProtoMember(3)]
        public int BlockId { get; }

        /// <summary>
        /// Row and cell may be null, unlike BlockId; these ProtoMember numbers must stay stable for
        /// earlier payloads to decode.
        /// </summary>
        [ProtoMember(4)]
        public int? RowId { get; }

        [ProtoMember(5)]
        public int? CellId { get; }

        public IEnvelope Envelop(string orgCode, string username, string stationName) => Envelope<PickRecordBlockComboUpdatedEvent>.Create(this, orgCode, username, stationName, PickRecordGuid);
    }
}
