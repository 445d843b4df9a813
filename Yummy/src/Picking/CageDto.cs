namespace Yummy.Picking;

/// <summary>
/// For data tranfering purpose to obey light weighted JSON format
/// </summary>
public record CageDto(
    int CageNumber,
    decimal? CageWeight,
    string PetName);
