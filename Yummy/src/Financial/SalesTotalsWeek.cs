/*
 * Builds one summary row per sales week. FromSeasonSales first runs Sale.EstimateWeeklyPrices over
 * the sales dated inside the season. It then groups all the given sales by YummyWeek, sums
 * weights, pallets, trays and money for each week, and returns the rows newest first. Each row
 * keeps its inputs behind private setters and works out trays, unpaid, other charges and paid
 * percentage on read. GenerateId keys a row by its week start date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Sales;
using Yummy.Types;

namespace Yummy.Financial;

public class SalesTotalsWeek
{
    private SalesTotalsWeek() {}
    
    public SalesTotalsWeek(DateTime weekStarting, double kgs, int pallets, int traysPriced, int traysUnpriced, decimal priceTrayAvg, decimal salesGross, 
        decimal salesEstimated, decimal paidToDate, decimal charges, decimal freight, decimal royalties)
    {
        WeekStarting = weekStarting;
        Kgs = kgs;
        Pallets = pallets;
        TraysPriced = traysPriced;
        TraysUnpriced = traysUnpriced;
        PriceTrayAvg = priceTrayAvg;
        SalesGross = salesGross;
        SalesEstimated = salesEstimated;
        PaidToDate = paidToDate;
        Charges = charges;
        Freight = freight;
        Royalties = royalties;
    }

    public DateTime WeekStarting { get; private set; }
    public double Kgs { get; private set; }
    
    public int Pallets { get; private set; }
    
    public int TraysPriced { get; private set; }
    
    public int TraysUnpriced { get; private set; }
    
    /// <summary>
    /// Priced plus unpriced, e.g. 40 priced and 10 unpriced give 50.
    /// </summary>
    public int Trays { get { return TraysPriced + TraysUnpriced; } }

    public decimal PriceTrayAvg { get; private set; }
    
    public int StandardTrays { get; set; }
    
    public decimal StandardTrayPrice { get; set; }
    
    public decimal SalesGross { get; private set; }
    
    public decimal SalesEstimated { get; private set; }
    
    public decimal PaidToDate { get; private set; }
    
    public decimal Charges { get; private set; }
    public decimal Freight { get; private set; }
    public decimal Royalties { get; private set; }
    
    /// <summary>
    /// Goes negative when payments exceed the estimate.
    /// </summary>
    public decimal Unpaid { get { return SalesEstimated - PaidToDate; } }
    /// <summary>
    /// Charges left once freight and royalties are taken out, e.g. 500 - 120 - 80 = 300.
    /// </summary>
    public decimal OtherCharges { get { return Charges - Freight - Royalties; } }
    
    
    public float? PaidToPercent
    {
        get
        {
            // Returns null instead of dividing by zero. Otherwise it returns a ratio: 750 paid of
            // 1000 gives 0.75, not 75.
            if (SalesEstimated == 0) return null;
            return (float)(PaidToDate / SalesEstimated);
        }
    }

    public static string GenerateId(SalesTotalsWeek s)
    {
        // The id is the week start as yyyy-MM-dd, so rows for the same week start share an id.
        return $"{s.WeekStarting.ToString("yyyy-MM-dd")}";
    }

    public static SalesTotalsWeek[] FromSeasonSales(IEnumerable<Sale> sales,
       YummySeason season, IEnumerable<Yummy.List.PunnetType> allPunnets)
    {
        // Only sales from the season start up to, but not including, the next season's start go to
        // the price estimate. It runs before any totals below are read.
        Sale.EstimateWeeklyPrices(sales.Where(s => s.SaleDate >= season.SeasonStartDate && s.SaleDate < season.GetNextSeason().SeasonStartDate), allPunnets);
        
        List<SalesTotalsWeek> results = new List<SalesTotalsWeek>();
    
        // Groups are ordered by ascending week date here, but the returned array is sorted again
        // at the end.
        foreach (var g in sales.GroupBy(s => YummyWeek.FromDate(s.SaleDate)).OrderBy(g => g.Key.Date).Select(g => new { Week = g.Key, Sales = g }))
        {
            Sale[] packedData = g.Sales.ToArray();
        
            double kgs = packedData.Sum(s => s.CalculateWeightKgs(allPunnets, 1.1f));
            int pallets = packedData.Sum(a => a.PalletCount);
            int unpricedTrays = packedData.Sum(a => a.UnpricedTrays);
            // Priced trays are all trays less unpriced ones, e.g. 50 trays with 10 unpriced gives
            // 40.
            int priceTrays = packedData.Sum(a => a.TrayCount) - unpricedTrays;
            // A sale with no SaleAmount adds 0 to gross.
            decimal gross = packedData.Sum(a => a.SaleAmount ?? 0);
            // Average price per priced tray, or 0 when no tray is priced, so there is no division
            // by zero. For example, a gross of 800 over 40 priced trays gives 20.
            decimal priceTrayAvg = priceTrays == 0 ? 0 : gross / priceTrays;
            // Applies the priced-tray average to every tray, priced or not: 20 × 50 trays gives an
            // estimate of 1000.
            decimal estimatedSales = priceTrayAvg * packedData.Sum(a => a.TrayCount);
            decimal paidToDate = packedData.Sum(a => a.AmountPaid);
            decimal charges = packedData.Sum(a => a.Charges.Sum(ch => ch.Amount));
            decimal freight = packedData.Sum(a => a.Freight);
            decimal royalties = packedData.Sum(a => a.Royalties);
            
            SalesTotalsWeek result = new SalesTotalsWeek(g.Week.Date, kgs, pallets, priceTrays, unpricedTrays, priceTrayAvg, gross, estimatedSales, paidToDate, charges, freight, royalties);
            
            results.Add(result);
        }
        
        // Newest week first.
        return results.OrderByDescending(a => a.WeekStarting).ToArray();
    }
}
