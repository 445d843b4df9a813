namespace Yummy.Picking;

/// <summary>
/// This class defines the fixed attributes of a specific type of cage, with its id. 
/// </summary>
/// <param name="CageTypeId">Type of cage, unique id within a production configuration</param>
/// <param name="RangeStart">Minimum cage number for this type</param>
/// <param name="RangeEnd">Maximum cage number for this type</param>
/// <param name="CageTypeName">Name of the type of cage</param>
/// <param name="TrayDefinitionId">Type of the tray that this cage uses</param>
/// <param name="FillCapacity">Fill capacity of the cage</param>
/// <param name="CageWeight">The weight of the cage</param>
/// <param name="FruitWeight">The fruit weight of the fulfilled cage </param>
/// <param name="ContainerName">Display Name in the UI</param>
/// <param name="ModifiedAt">Time when modifed</param>
/// <param name="Modifier">User name of the modifier</param>
public record CageType(
    int CageTypeId,
    int RangeStart,
    int RangeEnd,
    string CageTypeName,
    int TrayDefinitionId,
    int FillCapacity,
    decimal CageWeight,
    decimal? FruitWeight,
    string ContainerName,
    DateTimeOffset ModifiedAt,
    string Modifier
);
