/*
 * Models per-employee picking performance, either from totals given directly or by summing a list
 * of PickUnitCost lines for kgs, rubbish, outer and inner counts and cost. Both event records
 * derive hourly rates from HoursWorked on every read, so calling SubtractHours first lowers later
 * rates.
 */
using System;
using System.Linq;

namespace Yummy.Picking;

public record PickEventKgsPerformance(int EmployeeId, DateTime RecordedAt, int BlockId, string StationName, decimal KgsPicked, decimal RubbishKgs, decimal HoursWorked, decimal ContainerCount, decimal InnerCount)
{
    public decimal HoursWorked { get; private set; } = HoursWorked;
    /// <summary>
    /// Zero hours yields 0 instead of dividing by zero; 120 kgs over 8 hours gives 15.
    /// </summary>
    public decimal KgsPerHour => HoursWorked == 0 ? 0 : KgsPicked / HoursWorked;
    /// <summary>
    /// Zero hours yields null here, not 0.
    /// </summary>
    public decimal? ContainersPerHour => HoursWorked == 0 ? null : ContainerCount / HoursWorked;    
    public void SubtractHours(decimal lunch) => HoursWorked -= lunch;
}

public record PickEventPerformance(int EmployeeId, DateTime RecordedAt, int BlockId, string StationName, decimal HoursWorked, PickUnitCost[] Units)
{
    public decimal HoursWorked { get; private set; } = HoursWorked;
    public decimal KgsPerHour => HoursWorked == 0 ? 0 : KgsPicked / HoursWorked;
    public decimal KgsPicked => Units.Sum(u => u.Kgs);
    /// <summary>
    /// Rubbish units are also counted in KgsPicked.
    /// </summary>
    public decimal RubbishKgs => Units.Where(a => a.IsRubbish).Sum(u => u.Kgs);
    public decimal ContainerCount => Units.Sum(u => u.OuterCount);
    public decimal InnerCount => Units.Sum(u => u.InnerCount);

    public decimal? ContainersPerHour => HoursWorked == 0 ? null : ContainerCount / HoursWorked;
    /// <summary>
    /// Null unit costs are skipped by Sum, so all-null or empty Units gives 0.
    /// </summary>
    public decimal? Cost => Units.Sum(u => u.Cost);
    public bool HasInner => InnerCount != 0;
    public void SubtractHours(decimal lunch) => HoursWorked -= lunch;
}

public record PickUnitCost(string UnitName, string UnitDetail, string PayableVariantName, decimal PayableQty, decimal Kgs, decimal OuterCount, string OuterName, decimal InnerCount, string InnerName, bool IsRubbish, decimal? Cost)
{
    public decimal? Cost { get; private set; } = Cost;
    /// <summary>
    /// "Bin" with detail "Large" gives "Bin Large"; an empty or identical detail gives just "Bin".
    /// </summary>
    public string UnitDisplayName => (UnitDetail == UnitName ? UnitName : (string.IsNullOrEmpty(UnitDetail) ? UnitName : UnitName + " " + UnitDetail));
    public bool HasInner => InnerCount != 0;

    public void SetCost(decimal? cost)
    {
        this.Cost = cost;
    }
}
