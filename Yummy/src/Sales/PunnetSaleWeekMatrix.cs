/*
 * Holds one week's sales as parallel arrays that share one index per punnet type: trays sold, how
 * many of those trays have no price, and the sales amount of the priced trays. Unpriced trays are
 * valued at an average price per priced tray to estimate full sales. When a type has no priced
 * trays, the price falls back to the week's overall average, then to last week's figures, then to
 * zero. The arrays must be the same length and aligned by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.List;
using Yummy.Packing;
using Yummy.Types;

namespace Yummy.Sales;

public class PunnetSaleWeekMatrix(YummyWeek week, PunnetType[] punnetTypes, int[] traysSold, int[] traysUnpriced, decimal[] sales)
{
    public YummyWeek Week { get; private set; } = week;
    public PunnetType[] PunnetTypes { get; private set; } = punnetTypes;
    public int[] TraysSold { get; private set; } = traysSold;
    public int[] TraysUnpriced { get; private set; } = traysUnpriced;
    public decimal[] Sales { get; private set; } = sales;

    /// <returns>Tuple(PunnetType, average tray price(unit price * tray count))</returns>
    public IEnumerable<Tuple<PunnetType, decimal>> GetAverageTrayPrices()
    {
        for (int i = 0; i < PunnetTypes.Length; i++)
        {
            // A type whose trays are all unpriced is left out of the result, which also avoids
            // dividing by zero.
            if (TraysSold[i] == TraysUnpriced[i])
                continue;
            var ave = Sales[i] / (TraysSold[i] - TraysUnpriced[i]);
            yield return Tuple.Create(PunnetTypes[i], ave);
        }
    }

    public decimal[] GetEstimatedSales()
    {
        var pricedTrays = TraysSold.Sum() - TraysUnpriced.Sum();
        // The whole-week average is used for types with no priced trays. It is zero when no tray
        // in the week is priced, so those types' estimate is just their recorded sales.
        var defaultAvePrice = pricedTrays == 0
            ? decimal.Zero
            : Sales.Sum() / pricedTrays;

        var ret = new decimal[PunnetTypes.Length];
        for (int i = 0; i < PunnetTypes.Length; i++)
        {
            var avePrice = TraysSold[i] == TraysUnpriced[i]
                ? defaultAvePrice
                : Sales[i] / (TraysSold[i] - TraysUnpriced[i]);

            // Example: 10 trays sold, 2 unpriced, sales 400 gives 400 / 8 = 50 per tray, so the
            // estimate is 50 * 2 + 400 = 500.
            ret[i] = avePrice * TraysUnpriced[i] + Sales[i];
        }
        return ret;
    }

    public static decimal[] EstimateSales(PunnetSaleWeekMatrix thisWeek, PunnetSaleWeekMatrix lastWeek)
    {
        // 先週のデータがあれば利用する
        var defaultAvePrice = CalcDefaultAvePrice(thisWeek) ?? (lastWeek == null ? null : CalcDefaultAvePrice(lastWeek)) ?? 0;

        var types = thisWeek.PunnetTypes;
        var ret = new decimal[types.Length];
        for (int i = 0; i < types.Length; i++)
        {
            var type = types[i];
            var pricedTrays = thisWeek.TraysSold[i] - thisWeek.TraysUnpriced[i];

            // Falls back to last week's average for the same type id, then to this week's overall
            // average, then last week's overall average, then zero.
            var avePrice = pricedTrays == 0
                ? CalcAvePrice(lastWeek, type) ?? defaultAvePrice
                : thisWeek.Sales[i] / pricedTrays;

            ret[i] = avePrice * thisWeek.TraysUnpriced[i] + thisWeek.Sales[i];
        }
        return ret;
    }

    public static decimal? CalcAvePrice(PunnetSaleWeekMatrix? weekOp, PunnetType punnetType)
    {
        if (weekOp == null)
            return null;
        var week = weekOp;
        // Matches by PunnetTypeId, so the two weeks' type arrays need not share order. With no
        // match, type is null and IndexOf gives -1, so the method returns null.
        var type = week.PunnetTypes.FirstOrDefault(a => a.PunnetTypeId == punnetType.PunnetTypeId);
        var i = Array.IndexOf(week.PunnetTypes, type);
        if (i < 0)
            return null;

        var pricedTrays = week.TraysSold[i] - week.TraysUnpriced[i];
        return pricedTrays == 0
            ? null
            : week.Sales[i] / pricedTrays;
    }

    private static decimal? CalcDefaultAvePrice(PunnetSaleWeekMatrix week)
    {
        // Returns null rather than zero so callers can fall through to the next fallback.
        var pricedTrays = week.TraysSold.Sum() - week.TraysUnpriced.Sum();
        return pricedTrays == 0
            ? null
            : week.Sales.Sum() / pricedTrays;
    }

    public decimal GetPackagingCost(
        IEnumerable<PackagingCost> allPackagingCosts,
        decimal defaultPunnetPrice = (decimal)0.1,
        decimal defaultTrayPrice = 1.0m
    )
    {
        var ret = new decimal[PunnetTypes.Length];
        for (int i = 0; i < PunnetTypes.Length; i++)
        {
            var type = PunnetTypes[i];
            var trayCount = TraysSold[i];
            // Example with default prices: 3 trays of a type with DefaultTrayCount 8 cost 3 * 1.0
            // + 24 * 0.1 = 5.4.
            var punnetCount = trayCount * type.DefaultTrayCount;
            // Costs are looked up for the week's date, and the defaults apply only when no cost is
            // found.
            var trayPrice = PackagingCost.GetOuterCost(type.PunnetTypeId, Week.Date, allPackagingCosts)
                ?? defaultTrayPrice;
            var punnetPrice = PackagingCost.GetInnerCost(type.PunnetTypeId, Week.Date, allPackagingCosts)
                ?? defaultPunnetPrice;
            ret[i] = trayCount * trayPrice + punnetCount * punnetPrice;
        }
        return ret.Sum();
    }

}
