namespace Yummy.Picking;

using Yummy.Types;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Event representing the fact that a new pick-box
/// scan block had been recorded.
/// </summary>
public class PickBoxesRecordedEvent : IYummyEvent, IBatchUnitNumberSource
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PickBoxesRecordedEvent"/> class.
    /// </summary>
    /// <param name="id">The unique identifier of the event.</param>
    /// <param name="pickedAt">The timestamp when the pick boxes were recorded.</param>
    /// <param name="cage">The weighing cage used, if any.</param>
    /// <param name="batchUnitNumber">The batch unit number, if applicable.</param>
    /// <param name="trays">The collection of scanned pick boxes.</param>
    /// <param name="stationName">The name of the station where the pick boxes were recorded.</param>
    /// <param name="grossWeight">The gross weight of the batch, if weighed.</param>
    /// <param name="cageWeight">The weight of the cage used, if any.</param>
    /// <param name="eventStream">The event stream ID; the event always uses stream 40.</param>
    public PickBoxesRecordedEvent(Guid id, DateTimeOffset pickedAt, int? cage, int? batchUnitNumber, IEnumerable<ScannedPickBox> trays, string stationName, double? grossWeight, double? cageWeight, int eventStream = 40)
    {
        // eventStream is ignored and the stream is fixed at 40 below, so every instance routes to
        // the same callback.
        this.Id = id;
        this.PickedAt = pickedAt;
        this.Cage = cage;
        this.BatchUnitNumber = batchUnitNumber;
        // The sequence is kept as given, so a lazy source is enumerated again by each of
        // GetFields, GetNetWeight and GetTrayCount.
        this.Trays = trays;
        this.StationName = stationName;
        this.GrossWeight = grossWeight;
        this.CageWeight = cageWeight;
        this.EventStream = 40;
    }

    /// <summary>
    /// Gets the unique identifier of the event.
    /// </summary>
    public Guid Id { get; private set; }

    /// <summary>
    /// Gets the timestamp when the pick boxes were recorded.
    /// </summary>
    public DateTimeOffset PickedAt { get; private set; }

    /// <summary>
    /// Gets the weighing cage used, if any.
    /// </summary>
    public int? Cage { get; private set; }

    /// <summary>
    /// Gets the batch unit number, if applicable.
    /// </summary>
    public int? BatchUnitNumber { get; private set; }

    /// <summary>
    /// Gets the collection of scanned pick boxes.
    /// </summary>
    public IEnumerable<ScannedPickBox> Trays { get; private set; }

    /// <summary>
    /// Gets the name of the station where the pick boxes were recorded.
    /// </summary>
    public string StationName { get; private set; }

    /// <summary>
    /// Gets the gross weight of the batch, if weighed.
    /// </summary>
    public double? GrossWeight { get; private set; }

    /// <summary>
    /// Gets the weight of the cage used, if any.
    /// </summary>
    public double? CageWeight { get; private set; }

    /// <summary>
    /// Gets the event stream ID for routing to the correct message callback.
    /// </summary>
    public int EventStream { get; private set; }

    /// <summary>
    /// Envelops this event into an IEnvelope for dispatch.
    /// </summary>
    /// <param name="orgCode">Organization code.</param>
    /// <param name="username">Username.</param>
    /// <param name="stationName">Station name.</param>
    /// <returns>An IEnvelope wrapping this event.</returns>
    public IEnvelope Envelop(string orgCode, string username, string stationName)
    {
        // The event's own id is handed to the envelope, unlike the command and the average-weight
        // event.
        return Envelope<PickBoxesRecordedEvent>.Create(this, orgCode, username, stationName, this.Id);
    }

    /// <summary>
    /// Gets the field numbers for all trays in this pick block.
    /// </summary>
    /// <returns>An enumerable of field numbers for all trays.</returns>
    public IEnumerable<int> GetFields() => this.Trays.Select(a => a.FieldNumber).ToArray();

    /// <summary>
    /// Gets the total net fruit weight across all trays.
    /// </summary>
    /// <returns>The sum of net weight of all trays as float.</returns>
    public float GetNetWeight() => this.Trays.Sum(a => a.NetWeight);

    /// <summary>
    /// Gets the count of trays in this pick block.
    /// </summary>
    /// <returns>An integer count of trays.</returns>
    public int GetTrayCount() => this.Trays.Count();
}
