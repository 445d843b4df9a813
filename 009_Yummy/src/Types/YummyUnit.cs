namespace Yummy.Types;

/// <summary>
/// A quantity with its unit, e.g. an area in hectares (NewHa).
/// </summary>
public record YummyUnit(string Unit, double Value)
{
    public static YummyUnit NewHa(double value) => new("ha", value);
}
