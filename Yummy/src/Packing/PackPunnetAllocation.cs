/*
 * Holds a punnet allocation record and two events: one raised when punnets are allocated to an
 * employee at a location, and one raised when that allocation is confirmed as packed. Each event
 * wraps itself in an envelope that carries the organisation code, username and station name.
 */
using Yummy.Types;

namespace Yummy.Packing;

public record PackPunnetAllocation(int? Id, Guid AllocationGuid, int SequenceNumber,
                     int EmployeeId, int PunnetTypeId, int LocationId,
                     DateTime AllocatedAt, int QuantityAllocated,
                     DateTime ConfirmedAt, int QuantityConfirmed,
                     Guid PackingPunnetsId);

/// <summary>
/// EventStream is 50 unless the caller passes another value, and both events use the same default.
/// </summary>
public record PunnetsAllocatedEvent(Guid Id, int SequenceNumber,
                     int EmployeeId, int PunnetTypeId, int LocationId,
                     DateTime AllocatedAt, int QuantityAllocated,
                     int EventStream = 50) : IYummyEvent
{
    public IEnvelope Envelop(string orgCode, string username, string stationName)
        => Envelope<PunnetsAllocatedEvent>.Create(this, orgCode, username, stationName);
}


/// <summary>
/// Points back to an allocation through AllocationGuid and adds the confirmed quantity and time.
/// </summary>
public record PunnetAllocationPackedEvent(Guid Id, Guid AllocationGuid,
                             int EmployeeId, int PunnetTypeId, int LocationId,
                             int SequenceNumber,
                             DateTime ConfirmedAt, int QuantityConfirmed,
                             Guid PackingPunnetsId,
                             int EventStream = 50) : IYummyEvent
{
    public IEnvelope Envelop(string orgCode, string username, string stationName)
        => Envelope<PunnetAllocationPackedEvent>.Create(this, orgCode, username, stationName);

}
