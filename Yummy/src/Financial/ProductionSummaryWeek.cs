/*
 * Holds one week's production summary: weight and packed counts, hours, pay and tray rates, a
 * breakdown of costs, and wages, sales, estimated sales and rent. All values are nullable and set
 * only through a constructor; nothing here derives one figure from another. GenerateId turns the
 * week's start date into a text key, in the same form as ProductionData.GenerateId.
 */
#nullable enable
using System;
namespace Yummy.Financial;

public class ProductionSummaryWeek
{
    
    /// <summary>
    /// Leaves WeekStarting at DateTime.MinValue and every other property null, and can be called
    /// only from inside the class or by reflection.
    /// </summary>
    private ProductionSummaryWeek()
    {
    }

    public ProductionSummaryWeek(DateTime weekStarting, decimal? payPerKg, decimal? avgTrayCost, decimal? avgTrayPrice,
        double? netWeight, int? punnetsPacked, int? traysPacked, double? hrs, decimal? pickCost,
        decimal? punnetCost, decimal? trayCost, decimal? packCost, decimal? hrsCost, decimal? prodCosts, decimal? wages,
        decimal? sales, decimal? salesEstimated, decimal? rent)
    {
        WeekStarting = weekStarting;
        PayPerKg = payPerKg;
        AvgTrayCost = avgTrayCost;
        AvgTrayPrice = avgTrayPrice;
        NetWeight = netWeight;
        PunnetsPacked = punnetsPacked;
        TraysPacked = traysPacked;
        Hrs = hrs;
        PickCost = pickCost;
        PunnetCost = punnetCost;
        TrayCost = trayCost;
        PackCost = packCost;
        HrsCost = hrsCost;
        ProdCosts = prodCosts;
        Wages = wages;
        Sales = sales;
        SalesEstimated = salesEstimated;
        Rent = rent;
    }

    public DateTime WeekStarting { get; private set; }

    public decimal? PayPerKg { get; private set; }
    public decimal? AvgTrayCost { get; private set; }
    public decimal? AvgTrayPrice { get; private set; }

    public double? NetWeight { get; private set; }
    public int? PunnetsPacked { get; private set; }
    public int? TraysPacked { get; private set; }
    public double? Hrs { get; private set; }

    public decimal? PickCost { get; private set; }
    public decimal? PunnetCost { get; private set; }
    public decimal? TrayCost { get; private set; }
    public decimal? PackCost { get; private set; }
    public decimal? HrsCost { get; private set; }

    public decimal? ProdCosts { get; private set; }
    public decimal? Wages { get; private set; }
    public decimal? Sales { get; private set; }

    public decimal? SalesEstimated { get; private set; }
    public decimal? Rent { get; private set; }
    
    
    /// <summary>
    /// The key keeps only year, month and day, so two summaries whose start falls on the same day
    /// share an id whatever their time of day.
    /// </summary>
    public static string GenerateId(ProductionSummaryWeek p)  => p.WeekStarting.ToString("yyyy-MM-dd");
}
