namespace Yummy.Financial;

/// <summary>
/// Cost lines under one label.
/// </summary>
public record BasicCostGroup(string Label, BasicCost[] Costs);
