/*
 * Holds one pick unit's name, detail, kilograms, rubbish kilograms, outer and inner counts and
 * both container names as init-only record properties. The constructor and Deconstruct take the
 * same eight values in the same order, so a record built positionally can be split back into
 * variables by tuple-style deconstruction.
 */
namespace Yummy.Picking.Crunch;

public record PickUnitRecord
{
    /// <summary>
    /// Parameters share their names with the properties, so each assignment needs the this
    /// qualifier to reach the property.
    /// </summary>
    public PickUnitRecord(string UnitName, string UnitDetail, decimal Kgs, decimal RubbishKgs, decimal OuterCount, decimal InnerCount, string OuterContainerName, string InnerContainerName)
    {
        this.UnitName = UnitName;
        this.UnitDetail = UnitDetail;
        this.Kgs = Kgs;
        this.RubbishKgs = RubbishKgs;
        this.OuterCount = OuterCount;
        this.InnerCount = InnerCount;
        this.OuterContainerName = OuterContainerName;
        this.InnerContainerName = InnerContainerName;
    }

    public string UnitName { get; init; }
    public string UnitDetail { get; init; }
    public decimal Kgs { get; init; }
    public decimal RubbishKgs { get; init; }
    public decimal OuterCount { get; init; }
    public decimal InnerCount { get; init; }
    public string OuterContainerName { get; init; }
    public string InnerContainerName { get; init; }

    /// <summary>
    /// The out parameters follow the constructor's parameter order.
    /// </summary>
    public void Deconstruct(out string UnitName, out string UnitDetail, out decimal Kgs, out decimal RubbishKgs, out decimal OuterCount, out decimal InnerCount, out string OuterContainerName, out string InnerContainerName)
    {
        UnitName = this.UnitName;
        UnitDetail = this.UnitDetail;
        Kgs = this.Kgs;
        RubbishKgs = this.RubbishKgs;
        OuterCount = this.OuterCount;
        InnerCount = this.InnerCount;
        OuterContainerName = this.OuterContainerName;
        InnerContainerName = this.InnerContainerName;
    }
}
