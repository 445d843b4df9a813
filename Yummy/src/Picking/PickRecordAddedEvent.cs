/*
 * Records that one or more scanned containers were weighed together, optionally in a cage, at a
 * named station, along with optional gross and cage weights. Envelop wraps the event through
 * Envelope.Create and passes Id as the last argument, unlike the lunch and rate events.
 */
using Yummy.Types;

namespace Yummy.Picking;

/// <summary>
/// The second Message argument here is 2, while the other events in this namespace use 1.
/// </summary>
[Message("pick_record_added", 2)]
public class PickRecordAddedEvent : IYummyEvent
{
    public PickRecordAddedEvent(
        Guid id,
        DateTimeOffset pickedAt,
        int? cage,
        IEnumerable<ScannedPickRecord> containers,
        string stationName,
        double? grossWeight,
        double? cageWeight,
        int eventStream = (int)EventStreamId.PickRecordActivityEvents)
    {
        Id = id;
        PickedAt = pickedAt;
        Cage = cage;
        Containers = containers;
        StationName = stationName;
        GrossWeight = grossWeight;
        CageWeight = cageWeight;
        EventStream = (int)EventStreamId.PickRecordActivityEvents;
    }

    public Guid Id { get; private set; }
    public DateTimeOffset PickedAt { get; private set; }
    public int? Cage { get; private set; }
    /// <summary>
    /// Holds the sequence as passed in. ScannedPickRecord.ToPure reads PickedAt, StationName and
    /// Cage from this event to complete each stored record.
    /// </summary>
    public IEnumerable<ScannedPickRecord> Containers { get; private set; }
    public string StationName { get; private set; }
    public double? GrossWeight { get; private set; }
    public double? CageWeight { get; private set; }
    public int EventStream { get; private set; }

    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        return Envelope<PickRecordAddedEvent>.Create(this, orgCode, username, stationName, Id);
    }
}
