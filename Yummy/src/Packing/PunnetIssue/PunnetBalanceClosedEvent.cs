/*
 * Records an employee's closing punnet balance for one type at a given time, serialized with
 * protobuf-net. The private constructor is used for deserialization and sets EventStream, which is
 * left out of the wire format. The numbered members fix each field's wire tag, so renumbering them
 * would stop stored events from being read.
 */
using ProtoBuf;
using Yummy.Types;

#pragma warning disable CS8618

namespace Yummy.Packing.PunnetIssue;

[ProtoContract]
public class PunnetBalanceClosedEvent : IYummyEvent
{
    private PunnetBalanceClosedEvent() {
        EventStream = (int)Yummy.Types.EventStream.Packing;
    }

    public PunnetBalanceClosedEvent(Guid id, int employeeId, DateTimeOffset closedAt, int punnetTypeId, int quantity, int? locationId)
    {
        Id = id;
        EmployeeId = employeeId;
        ClosedAt = closedAt;
        PunnetTypeId = punnetTypeId;
        Quantity = quantity;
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
    public DateTimeOffset ClosedAt { get; private set; }

    [ProtoMember(4)]
    public int PunnetTypeId { get; private set; }

    /// <summary>
    /// Quantity holds the full closing count, because the week view writes the overridden balance
    /// here and not a change.
    /// </summary>
    [ProtoMember(5)]
    public int Quantity { get; private set; }

    [ProtoMember(7)]
    public int? LocationId { get; private set; }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
        => Envelope<PunnetBalanceClosedEvent>.Create(this, orgCode, username, stationName);
}
