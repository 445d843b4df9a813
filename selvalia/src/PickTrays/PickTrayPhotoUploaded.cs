/*
 * Declares an immutable record carrying one uploaded tray photo's URL, capture time, farm,
 * station, cultivar and tray definition, as a message implementing IDeepMessage.
 */
using Yummy.Types;

namespace selvalia.PickTrays;

/// <summary>
/// EmployeeId and BlockId are nullable, so a photo may arrive without either.
/// </summary>
public record PickTrayPhotoUploaded(
                                        Guid MessageId,
                                        string FarmCode,
                                        DateTimeOffset TakenAt,
                                        string PhotoUrl,
                                        int? EmployeeId,
                                        Guid CultivarGuid,
                                        int TrayDefinitionId,
                                        int? BlockId,
                                        string StationName) : IDeepMessage;
