using System;
using System.Collections.Generic;
using System.Linq;

namespace Yummy.Packing;

/// <summary>
/// One dated cost entry per punnet type; an entry applies from its effective date onward.
/// </summary>
public class PackagingCost(DateTime effectiveDate, int punnetTypeId, decimal outerCost, decimal innerCost)
{
    public DateTime EffectiveDate { get; private set; } = effectiveDate;
    public int PunnetTypeId { get; private set; } = punnetTypeId;
    public decimal OuterCost { get; private set; } = outerCost;
    public decimal InnerCost { get; private set; } = innerCost;

    /// <summary>
    /// Returns null when the type has no entries. A date on or before the earliest entry gets that
    /// entry's cost. Example: entries on day 1 and day 10, asked for day 10, gives day 10's cost,
    /// because entries dated on or before the asked date are taken.
    /// </summary>
    public static decimal? GetOuterCost(int trayTypeId, DateTime asOfDate,
        IEnumerable<PackagingCost> allCosts)
    {
        // The query is deferred and re-enumerated by each later call, so allCosts must give the
        // same items on every pass.
        var sorted = allCosts.Where(a => a.PunnetTypeId == trayTypeId).OrderBy(a => a.EffectiveDate);
        if (sorted.Count() == 0)
            return null;
        if (asOfDate <= sorted.First().EffectiveDate)
            return sorted.First().OuterCost;
        // Entries sharing the same date keep their input order, so the last one in the input wins.
        return sorted.Where(a => a.EffectiveDate <= asOfDate).Last().OuterCost;
    }

    /// <summary>
    /// Applies the same date rule as the outer cost, but to the inner cost.
    /// </summary>
    public static decimal? GetInnerCost(int trayTypeId, DateTime asOfDate,
        IEnumerable<PackagingCost> allCosts)
    {
        var sorted = allCosts.Where(a => a.PunnetTypeId == trayTypeId).OrderBy(a => a.EffectiveDate);
        if (sorted.Count() == 0)
            return null;

        if (asOfDate <= sorted.First().EffectiveDate)
            return sorted.First().InnerCost!;
        return sorted.Where(a => a.EffectiveDate <= asOfDate).Last().InnerCost!;
    }
}
