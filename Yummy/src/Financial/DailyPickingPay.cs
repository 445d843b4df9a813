namespace Yummy.Financial;

/// <summary>
/// A day's per-kg picking pay rate. WorkDate is its identity.
/// </summary>
public class DailyPickingPay
{
    // For serialization
    private DailyPickingPay()
    {
    }

    public DailyPickingPay(DateTime workDate, double kgsPicked, decimal payPerKgCalculated, decimal? payPerKgOverride,
        decimal payPerKg, int season)
    {
        WorkDate = workDate;
        KgsPicked = kgsPicked;
        PayPerKgCalculated = payPerKgCalculated;
        PayPerKgOverride = payPerKgOverride;
        PayPerKg = payPerKg;
        Season = season;
    }

    public DateTime WorkDate { get; private set; }
    public double KgsPicked { get; private set; }
    public decimal PayPerKgCalculated { get; private set; }
    public decimal? PayPerKgOverride { get; private set; }
    public decimal PayPerKg { get; private set; }
    public int Season { get; private set; }
    public decimal Cost => (decimal)KgsPicked * PayPerKg;
    /// <summary>
    /// A day counts as approved only once an override rate has been set. The calculated rate alone
    /// is never approved.
    /// </summary>
    public bool Approved => PayPerKgOverride.HasValue;

    public static string GenerateId(DailyPickingPay dpp)
    {
        // The id carries only the date, so two records on the same day share an id.
        return dpp.WorkDate.ToString("yyyy-MM-dd");
    }

    /// <summary>
    /// Calculate the hourly rate for picking in a day
    /// </summary>
    /// <param name="hoursPicking"></param>
    /// <param name="casualRate"></param>
    /// <returns></returns>
    public static decimal CalculateHourlyCost(double hoursPicking, decimal casualRate)
    {
        return (decimal)hoursPicking * casualRate;
    }

    /// <summary>
    /// Calculate the rate for a day's picking.
    /// </summary>
    /// <param name="hoursPicking">Hours worked</param>
    /// <param name="kgsPicked">Total kgs picked</param>
    /// <param name="piecemealRate">The hourly piecemeal rate</param>
    /// <param name="pickingBonus">The Cherry Pickers' bonus, apply it now so it's not lost in day to day weighted rates for each employee.</param>
    /// <returns>The per kg rate for the day</returns>
    public static decimal CalculateDailyRate(double hoursPicking, decimal kgsPicked, decimal piecemealRate,
        decimal pickingBonus)
    {
        // With no kilos picked the rate is 0, which avoids dividing by zero.
        if (kgsPicked == decimal.Zero) return decimal.Zero;

        // The rate is spread across kilos, then the bonus is taken off per kg. For example, 8 h ×
        // 30 / 120 kg = 2.00, less a 0.25 bonus gives 1.75. The result can be negative.
        return (decimal)hoursPicking * piecemealRate / kgsPicked - pickingBonus;
    }
}
