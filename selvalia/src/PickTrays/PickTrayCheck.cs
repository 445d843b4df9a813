/*
 * Immutable record holding one photographed pick tray's farm, location, container, assigned class
 * and timestamps.
 */
namespace selvalia.PickTrays;

/// <summary>
/// PickTrayQcId is the value that detected-object and QC-result records carry; equality compares
/// all twenty members.
/// </summary>
public record PickTrayCheck(long PickTrayQcId, 
    string FarmCode, 
    DateTimeOffset TakenAt, 
    string PhotoUrl, 
    int? EmployeeId, 
    int? WorkerId, 
    string Division, 
    string Cultivar, 
    string Location, 
    string Block, 
    string Station, 
    string Container, 
    int TrayDefinitionId, 
    int? ContainerWidthMm, 
    int? ContainerLengthMm, 
    string ClassAssigned, 
    DateTimeOffset CreatedAt, 
    DateTimeOffset ModifiedAt, 
    DateTimeOffset? QcSubmittedAt, 
    DateTimeOffset? QcCheckedAt);
