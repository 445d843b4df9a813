using System;

namespace selvalia
{
    /// <summary>
    /// Punnet rollen (Packed) i paket
    /// </summary>
    public record PackedInfo(
        Guid MessageId,
        string QrCode,
        string FarmCode,
        int LocationId,
        string StationName,
        DateTimeOffset PackedAt,
        int PunnetTypeId,
        int PackerId,
        int PickTrayNumber,
        decimal Weight
    );
}
