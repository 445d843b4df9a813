namespace Yummy.Performance;

/// <summary>
/// What a unit's piece rate is paid by; the values are the PayById of a pay variant
/// (0 kg, 1 outer containers, 2 inner containers).
/// </summary>
public static class PayBy
{
    public const int KgsPicked = 0;
    public const int OuterContainers = 1;
    public const int InnerContainers = 2;
}

/// <summary>
/// The same PayBy values under the names the pay-per-block costing uses.
/// </summary>
public static class RateType
{
    public const int byKg = PayBy.KgsPicked;
    public const int byOuter = PayBy.OuterContainers;
    public const int byInner = PayBy.InnerContainers;
}
