/*
 * Holds one day's picking figures for a division and location and rolls the per-unit kilos,
 * outers, inners and cost up into totals and cost-per-item rates. ToVM builds it from a
 * DailyPickingStats, with units sorted by name. The static helpers change the unit objects in
 * place: SetUnitRatesFromTotal spreads a total cost across units by weighted kilos,
 * RecalculateRatios resets each unit's primary rate to the highest unit kg rate, and
 * DetermineFullPickingFlags marks units from weigh-in tray data. The totals are computed on each
 * read, so these changes show in them at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Yummy.Picking;

public class DailyPickingStatsVM
{
    public DailyPickingStatsVM(DateTime workDate, string divisionCode, string divisionName, int? locationId, string locationName, PickingUnitStatsVM[] unitStats, int season)
    {
        WorkDate = workDate;
        DivisionCode = divisionCode;
        DivisionName = divisionName;
        LocationId = locationId;
        LocationName = locationName;
        UnitStats = unitStats;
        Season = season;
    }

    public DateTime WorkDate { get; private set; }
    public string DivisionCode { get; private set; }
    public string DivisionName { get; private set; }
    public int? LocationId { get; private set; }
    public string LocationName { get; private set; }
    public PickingUnitStatsVM[] UnitStats { get; private set; }
    public int Season { get; private set; }

    public decimal KgsPicked => UnitStats.Sum(a => a.KgsPicked);
    public decimal OutersPicked => UnitStats.Sum(a => a.OutersPicked);
    public decimal InnersPicked => UnitStats.Sum(a => a.InnersPicked);

    /// <summary>
    /// Summing nullable decimals skips units with no cost, so this is the total of the known costs.
    /// </summary>
    public decimal? Cost => UnitStats.Sum(a => a.Cost);
    /// <summary>
    /// Each rate is null when nothing of that kind was picked, which avoids dividing by zero.
    /// </summary>
    public decimal? KgRate => KgsPicked == 0 ? null : Cost / KgsPicked;
    public decimal? OuterRate => OutersPicked == 0 ? null : Cost / OutersPicked;
    public decimal? InnerRate => InnersPicked == 0 ? null : Cost / InnersPicked;

    /// <summary>
    /// With no units this is true, because All holds on an empty array.
    /// </summary>
    public bool Approved => UnitStats.All(a => a.Rate.HasValue);

    /// <summary>
    /// Returns the outer container whose units picked the most kilos, or null when there are no
    /// units. For example, with A at 120 kg and B at 80 kg plus 50 kg, the result is B, at 130 kg.
    /// </summary>
    public string MainOuterName => UnitStats.GroupBy(u => u.OuterContainerName).OrderByDescending(g => g.Sum(a => a.KgsPicked)).Select(g => new { g.Key, Sum = g.Sum(a => a.KgsPicked) }).FirstOrDefault()?.Key;
    public string MainInnerName => UnitStats.Where(u => u.HasInners).GroupBy(u => u.InnerContainerName).OrderByDescending(g => g.Sum(a => a.KgsPicked)).Select(g => new { g.Key, Sum = g.Sum(a => a.KgsPicked) }).FirstOrDefault()?.Key;
    public bool HasInners => UnitStats.Any(b => b.HasInners);

    public (string, decimal?, int)[] GetRates() => UnitStats.OrderBy(a => a.UnitName).Select(a => (a.UnitName, a.Rate, a.PayBy)).ToArray();
    public (int, string, decimal, int)[] GetApprovedRates() => UnitStats.OrderBy(a => a.UnitName).Where(a => a.Rate != null).Select(a => (a.UnitId, a.UnitName, a.Rate.Value, a.PayBy)).ToArray();

    /// <summary>
    /// A unit with no ratio is reported as 0.
    /// </summary>
    public (string, decimal)[] GetRatios() => UnitStats.OrderBy(a => a.UnitName).Select(a => (a.UnitName, a.PercentageOfPrimaryRate ?? default)).ToArray();
    public string GetRatiosKey() => string.Join("-", UnitStats.OrderBy(a => a.UnitName).Select(a => a.UnitName));

    public void RecalculateRatios()
    {
        // Max skips null kg rates and gives null when every unit lacks one.
        var rate = UnitStats.Max(a => a.KgRate);
        foreach (var unit in UnitStats)
        {
            unit.SetPrimaryRate(rate);
        }
    }

    public static DailyPickingStatsVM ToVM(DailyPickingStats s) => new(s.WorkDate, s.DivisionCode, s.DivisionName, s.LocationId, s.LocationName, s.UnitStats.OrderBy(a => a.UnitName).Select(a => new PickingUnitStatsVM(a)).ToArray(), s.Season);

    public static void SetUnitRatesFromTotal(DailyPickingStatsVM s, decimal totalCost, (string UnitName, decimal Ratio)[] ratios)
    {
        try
        {
            decimal totalKgs = 0m;
            foreach (var ratio in ratios)
            {
                // Single throws when a ratio names no unit or names more than one, which sends
                // control to the catch. Example: ratios A 1.0 at 100 kg and B 0.5 at 200 kg give
                // 200 weighted kilos. A cost of 400 then gives a rate of 2, so A gets 2.00 and B
                // gets 1.00.
                totalKgs += ratio.Ratio * s.UnitStats.Where(b => b.UnitName == ratio.UnitName).Select(c => c.KgsPicked).Single();
            }
            // If the weighted kilos are 0, this throws and control falls to the catch.
            var rate = totalCost / totalKgs;
            foreach (var unit in s.UnitStats)
            {
                var payBy = unit.PayBy;
                // If a unit has no matching ratio, First throws.
                var unitRatio = ratios.First(r => r.UnitName == unit.UnitName).Ratio;
                unit.SetPayBy(0, 2);  // hack to circumvent input restriction
                unit.Rate = Math.Round(rate * unitRatio, 2);
                unit.SetPayBy(payBy, 2);
            }
            foreach (var a in s.UnitStats)
            {
                // Runs after every rate is set, so the highest kg rate reflects the new rates.
                a.SetPrimaryRate(s.UnitStats.Max(a => a.KgRate));
            }
        }
        catch (Exception)
        {
            // If no kilos were picked there is no rate, so every crew's rate is cleared.
            var rate = totalCost / (s.KgsPicked == 0 ? null : s.KgsPicked);
            // When kilos were picked, every unit gets the same flat rate: total cost over all
            // kilos, rounded to two places.
            foreach (var b in s.UnitStats)
            {
                b.Rate = rate == null ? null : Math.Round(rate.Value, 2);
            }
            foreach (var b in s.UnitStats)
            {
                b.SetPrimaryRate(null);
            }
        }
    }

    public static void DetermineFullPickingFlags(DailyPickingStatsVM picking, IEnumerable<PickingWeighInStats> weights)
    {
        if (picking == null) return;
        foreach (var unit in picking.UnitStats)
        {
            var trays = weights.Where(a => a.UnitName == unit.UnitName);
            var count = trays.Count();
            var distinctTrays = trays.Select(a => Math.Round(a.TrayNetWeightAvg, 2)).Distinct().Count();
            // && binds before ||. Three trays with three distinct weights give true, and 30 trays
            // with four distinct weights give false.
            unit.IsProbablyFullPicking = count == 0 || count < 5 && distinctTrays > 2 || count < 50 && distinctTrays > 5 || count > 20 && distinctTrays > 10;
        }
    }
}
