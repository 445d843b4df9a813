/*
 * Carries a batch of packed trays scanned together as a protobuf-serializable event, along with a
 * batch code and an optional location. Both constructors set the routing stream to the same fixed
 * value, and Envelop wraps the event with the organisation, user and station it came from.
 */
using ProtoBuf;
using Yummy.Types;

namespace Yummy.Packing;


[ProtoContract()]
public class PackTraysScannedEvent : IYummyEvent
{
    /// <summary>
    /// EventStream is ProtoIgnore and so never travels on the wire. This constructor, which
    /// deserialization uses, must set it again so that read-back events route like newly created
    /// ones.
    /// </summary>
    private PackTraysScannedEvent() => EventStream = 50;
    public PackTraysScannedEvent(Guid id, PackedTray[] trays, string batchNumberCode, int? locationId)
    {
        Id = id;
        Trays = trays;
        BatchNumberCode = batchNumberCode;
        LocationId = locationId;
        EventStream = 50;
    }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
        => Envelope<PackTraysScannedEvent>.Create(this, orgCode, username, stationName);

    /// <summary>
    /// Event stream for routing - identifies which diffuser/process this event belongs to.
    /// </summary>
    [ProtoIgnore]
    public int EventStream { get; private set; }

    [ProtoMember(1)]
    public Guid Id { get; private set; }
    [ProtoMember(2)]
    public PackedTray[] Trays { get; private set; }
    [ProtoMember(3)]
    public string BatchNumberCode { get; private set; }
    /// <summary>
    /// Protobuf matches fields by these tag numbers and not by declaration order. Renumbering a tag
    /// would stop already-serialized events from reading back correctly.
    /// </summary>
    [ProtoMember(5)]
    public int? LocationId { get; private set; }
}
