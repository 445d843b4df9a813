/*
 * Immutable record describing a cage weighing; unlike the scan event, it has no block id, requires
 * a fill count and carries cage, empty tray and gross weights.
 */
using System;

namespace Yummy.Picking
{
    /// <summary>
    /// EventStream is 40 unless the caller supplies another value.
    /// </summary>
    public record CageWeighedEvent(
        Guid Id,
        int CageNumber,
        int CageTypeId,
        DateTimeOffset ScannedAt,
        string DivisionCode,
        int LocationId,
        string BlockName,
        string Status,
        int TrayDefinitionId,
        int FillCount,
        int FillCapacity,
        decimal CageWeight,
        decimal EmptyTrayWeight,
        decimal GrossWeight,
        int EventStream = 40): Yummy.Types.IYummyEvent
    {
        /// <summary>
        /// The event Id becomes the envelope uuid, as in the scan event.
        /// </summary>
        public Yummy.Types.IEnvelope Envelop(string orgCode, string username, string stationName)
            => Yummy.Types.Envelope<CageWeighedEvent>.Create(this,
                orgCode: orgCode,
                username: username,
                stationName: stationName,
                uuid: Id);
    }
}
