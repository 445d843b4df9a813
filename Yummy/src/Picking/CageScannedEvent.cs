/*
 * Immutable record describing a cage scan, in which block id and fill count may be null, that can
 * wrap itself in an envelope tagged with organisation, user and station.
 */
using System;

namespace Yummy.Picking
{
    public record CageScannedEvent(
        Guid Id,
        int CageNumber,
        int CageTypeId,
        DateTimeOffset ScannedAt,
        string DivisionCode,
        int LocationId,
        int? BlockId,
        string BlockName,
        string Status,
        int TrayDefinitionId,
        int? FillCount,
        int FillCapacity,
        int EventStream = 40): Yummy.Types.IYummyEvent
    {
        /// <summary>
        /// Passes the event's own Id as the envelope uuid, so both share one identifier.
        /// </summary>
        public Yummy.Types.IEnvelope Envelop(string orgCode, string username, string stationName)
            => Yummy.Types.Envelope<CageScannedEvent>.Create(this,
                orgCode: orgCode,
                username: username,
                stationName: stationName,
                uuid: Id);
    }
}
