namespace Yummy.Performance;

/// <summary>
/// Pay schedule for a group of workers with shared pay parameters.
/// </summary>
/// <param name="WorkerCount">Number of workers in this group</param>
/// <param name="HourlyRate">Hourly rate, if any</param>
/// <param name="TargetAvgHourlyRate">Target average hourly pay rate</param>
/// <param name="PricePerUnit">Price per unit, if any</param>
public record PieceRatePayGroup(
    int WorkerCount,
    decimal? HourlyRate,
    decimal? TargetAvgHourlyRate,
    decimal? PricePerUnit
);
