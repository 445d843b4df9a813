/*
 * Message carrying one pick tray photo with its farm, picker and field context for a quality
 * check; IDeepMessage comes from Yummy.Types.
 */
using Yummy.Types;

namespace selvalia.PickTrays;

/// <summary>
/// Container width and length in millimetres may be null, while TrayDefinitionId must always be
/// given.
/// </summary>
public record PickTrayQcInput(
    Guid            MessageId,
    long   PickTrayQcId,
    string          FarmCode,
    DateTimeOffset  TakenAt,
    string          PhotoUrl,
    int?            PickerId,
    string? Division, string? Cultivar,
    string? Location, string? Block,
    string? Station,  string? Container,
    int TrayDefinitionId,
    int? ContainerWidthMm, int? ContainerLengthMm,
    DateTimeOffset  SubmittedAt
) : IDeepMessage;
