/*
 * Records punnets of one type issued to an employee at a given time, optionally with a receipt,
 * serialized with protobuf-net. The private constructor is used for deserialization and sets
 * EventStream, which is left off the wire. The member numbers are wire tags that stored events
 * depend on.
 */
using ProtoBuf;
using Yummy.Types;

#pragma warning disable CS8618

namespace Yummy.Packing.PunnetIssue;

[ProtoContract]
public class PunnetsIssuedEvent : IYummyEvent
{
    private PunnetsIssuedEvent() {
        EventStream = (int)Yummy.Types.EventStream.Packing;
    }

    public PunnetsIssuedEvent(Guid id, int employeeId, DateTimeOffset issuedAt, int punnetTypeId, int quantity, int? locationId, string? receipt = null)
    {
        Id = id;
        EmployeeId = employeeId;
        IssuedAt = issuedAt;
        PunnetTypeId = punnetTypeId;
        Quantity = quantity;
        Receipt = receipt;
        LocationId = locationId;
        EventStream = (int)Yummy.Types.EventStream.Packing;
    }

    [ProtoIgnore]
    public int EventStream { get; private set; }

    [ProtoMember(1)]
    public Guid Id { get; private set; }

    [ProtoMember(2)]
    public int EmployeeId { get; private set; }

    [ProtoMember(3)]
    public DateTimeOffset IssuedAt { get; private set; }

    [ProtoMember(4)]
    public int PunnetTypeId { get; private set; }

    /// <summary>
    /// Quantity may be negative, because the week view records an override as the difference from
    /// the current count.
    /// </summary>
    [ProtoMember(5)]
    public int Quantity { get; private set; }

    /// <summary>
    /// Receipt is null unless a receipt is passed in; the week view's overrides never pass one.
    /// </summary>
    [ProtoMember(6)]
    public string? Receipt { get; private set; }

    [ProtoMember(8)]
    public int? LocationId { get; private set; }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
        => Envelope<PunnetsIssuedEvent>.Create(this, orgCode, username, stationName);
}
