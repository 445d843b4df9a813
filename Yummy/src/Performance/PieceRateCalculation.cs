namespace Yummy.Performance;

/// <summary>
/// Result of a piece rate calculation, including target rates, pricing, and pay group breakdown.
/// </summary>
/// <param name="WorkerCount">Number of workers the rate applies to</param>
/// <param name="Quantity">Number of units to produce</param>
/// <param name="Hours">Total hours available to produce</param>
/// <param name="PayableVariantName">Unit variant name</param>
/// <param name="PayGroups">Breakdown of pay schedule by worker count</param>
public record PieceRateCalculation(
    int WorkerCount,
    decimal Quantity,
    decimal Hours,
    string PayableVariantName,
    PieceRatePayGroup[] PayGroups
)
{
    /// <summary>Units per hour target (Quantity ÷ Hours).</summary>
    public decimal? UnitsPerHour => Hours > 0 ? Quantity / Hours : null;

    /// <summary>Average hours per worker (Hours ÷ WorkerCount).</summary>
    public decimal? AvgHours => Hours > 0 && WorkerCount != 0 ? Hours / WorkerCount : null;

    /// <summary>
    /// Calculate price per unit needed to achieve target hourly rate.
    /// </summary>
    /// <param name="targetHourlyRate">Target hourly pay rate</param>
    /// <returns>Price per unit, or null if hours invalid or no units</returns>
    public decimal? GetPricePerUnit(decimal targetHourlyRate)
    {
        // UnitsPerHour is null when Hours is zero or negative, and that null is returned as the
        // result instead of a price.
        var unitsPerHour = UnitsPerHour;
        // For example, 120 units in 8 hours is 15 units per hour, so a target rate of 22.50 per
        // hour needs 1.50 per unit.
        return unitsPerHour.HasValue && unitsPerHour.Value != 0 ? targetHourlyRate / unitsPerHour.Value : null;
    }
}
