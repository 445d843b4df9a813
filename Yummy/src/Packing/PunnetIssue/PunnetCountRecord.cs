namespace Yummy.Packing.PunnetIssue;
/// <summary>
/// Represents a record with punnet type information and quantity.
/// </summary>
/// <param name="PunnetTypeId">The unique identifier for the punnet type</param>
/// <param name="PunnetName">The name of the punnet type</param>
/// <param name="Quantity">The quantity of this punnet type</param>
public record PunnetCountRecord(int PunnetTypeId, string PunnetName, int Quantity);
