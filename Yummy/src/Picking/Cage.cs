namespace Yummy.Picking;

/// <summary>
/// This class defines the occurrance of a cage in the production system, 
/// together with the attributes of its type of cage.
/// </summary>
/// <param name="CageNumber">The unique 6-digit barcode</param>
/// <param name="PetName">User friendly name, optional</param>
/// <param name="CageTypeId">The id of CageType</param>
/// <param name="CageTypeName">Name of the type of cage</param>
/// <param name="TrayDefinitionId">Type of the tray that this cage uses</param>
/// <param name="FillCapacity">Fill capacity of the cage</param>
/// <param name="CageWeight">The weight of the cage</param>
/// <param name="FruitWeight">The fruit weight of the fulfilled cage </param>
/// <param name="ContainerName">Display Name in the UI</param>
/// <param name="ModifiedAt">Time when modifed</param>
/// <param name="Modifier">User name of the modifier</param>
public record Cage(
    int CageNumber,
    string PetName,
    int CageTypeId,
    string CageTypeName,
    int TrayDefinitionId,
    int FillCapacity,
    decimal CageWeight,
    decimal? FruitWeight,
    string ContainerName,
    DateTimeOffset ModifiedAt,
    string Modifier
)
{
    /// <summary>
    /// These are const, so each value is compiled into every assembly that uses it. Changing a
    /// value means rebuilding those callers, or they keep the old text.
    /// </summary>
    public const string CAGE_STATUS_BEGIN = "begin";
    public const string CAGE_STATUS_FIELD = "field";
    public const string CAGE_STATUS_TRANSPORT = "transport";
    public const string CAGE_STATUS_WEIGH = "weigh";
    /// <summary>
    /// Unlike the other values, this one contains a space, so text matching must use "cold room"
    /// exactly.
    /// </summary>
    public const string CAGE_STATUS_COLDROOM = "cold room";
    public const string CAGE_STATUS_PACK = "pack";
    public const string CAGE_STATUS_END = "end";
}
