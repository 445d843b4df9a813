using System;

namespace selvalia
{
    /// <summary>
    /// Kvalitetsresultat fra en punnet-quality scanner.
    /// </summary>
    public record PunnetQualityRecord(
        Guid MessageId,
        string QrCode,
        string FarmCode,
        int LocationId,
        string StationName,
        DateTimeOffset CheckedAt,
        string Grade,
        string Status,
        decimal Score,
        int BerryPass,
        int BerryUnderripe,
        int BerryOverripe,
        int BerryForeign,
        int BerryUndersize,
        int BerryBruise
    );
}
