namespace Yummy.Performance;

/// <summary>
/// Effective output target for a specific unit variant and pay method.
/// </summary>
/// <param name="UnitName">Unit variant name</param>
/// <param name="TargetOutputPerHour">Target output in units per hour for this unit</param>
/// <param name="PayBy">Pay method for this unit</param>
public record UnitOutputTarget(string UnitName, decimal? TargetOutputPerHour, int PayBy);
