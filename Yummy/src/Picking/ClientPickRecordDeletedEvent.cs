/*
 * Event recording that a client deleted a pick record, serialized with protobuf-net; Envelop
 * passes the record's Guid as the last argument to Envelope.Create.
 */
using ProtoBuf;
using Yummy.Types;

namespace Yummy.Picking
{
    [ProtoContract]
    public class ClientPickRecordDeletedEvent : IYummyEvent, IStayLocal
    {
        private ClientPickRecordDeletedEvent() { }
        public ClientPickRecordDeletedEvent(Guid id, Guid pickRecordGuid)
        {
            Id = id;
            PickRecordGuid = pickRecordGuid;
        }

        /// <summary>
        /// Constant stream number, excluded from protobuf and JSON output.
        /// </summary>
        [ProtoIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public int EventStream => 40;

        [ProtoMember(1)]
		public Guid Id { get; private set; }

        [ProtoMember(2)]
		public Guid PickRecordGuid { get; private set; }

        public IEnvelope Envelop(string orgCode, string username, string stationName) => Envelope<ClientPickRecordDeletedEvent>.Create(this, orgCode, username, stationName, PickRecordGuid);
    }
}
