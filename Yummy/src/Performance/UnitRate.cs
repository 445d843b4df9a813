namespace Yummy.Performance;

/// <summary>
/// Custom unit rate configuration for a specific unit variant and pay method.
/// </summary>
/// <param name="UnitName">Unit variant name</param>
/// <param name="Rate">Custom rate value for this unit variant</param>
/// <param name="PayBy">Pay method for this unit</param>
public record UnitRate(string UnitName, decimal? Rate, int PayBy);
