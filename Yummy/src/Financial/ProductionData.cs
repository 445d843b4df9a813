/*
 * Holds one period's picking, packing, wage, cost and sales figures and works out ratios and
 * per-kilo values from them each time they are read, with nothing cached. Every figure is
 * nullable, so a missing value stays distinct from zero, and a missing input generally makes the
 * derived value null. The constructor is the only code shown that sets the stored values. Each
 * ratio over PickedKgs returns null rather than dividing when picked weight is missing or not
 * positive, and returns a fraction, not a number times 100.
 */
#nullable enable
using System;


namespace Yummy.Financial;

public class ProductionData
{
    public ProductionData(DateTime periodStart, double? pickedKgs, double? pickedRubbishKgs, int? soldPunnets,
            int? soldTrays, double? packedKgsPremium, double? packedKgsBGrade, double? packedKgsSeconds,
            double? packShedWasteKgs, decimal? wagesPicking, decimal? wagesPacking, decimal? wagesTotal,
            decimal? packagingCost, decimal? productionCost, decimal? salesGross, decimal? salesPremium,
            decimal? salesBGrade, decimal? salesSeconds, decimal? freight, decimal? royalties, decimal? otherSalesCharges,
            decimal? salesNet, decimal? salesEstimated, decimal? rent)
    {
        PeriodStart = periodStart;
        PickedKgs = pickedKgs;
        PickedRubbishKgs = pickedRubbishKgs;
        SoldPunnets = soldPunnets;
        SoldTrays = soldTrays;
        PackedKgsPremium = packedKgsPremium;
        PackedKgsBGrade = packedKgsBGrade;
        PackedKgsSeconds = packedKgsSeconds;
        PackShedWasteKgs = packShedWasteKgs;
        WagesPicking = wagesPicking;
        WagesPacking = wagesPacking;
        WagesTotal = wagesTotal;
        PackagingCost = packagingCost;
        ProductionCost = productionCost;
        SalesGross = salesGross;
        SalesPremium = salesPremium;
        SalesBGrade = salesBGrade;
        SalesSeconds = salesSeconds;
        Freight = freight;
        Royalties = royalties;
        OtherSalesCharges = otherSalesCharges;
        SalesNet = salesNet;
        SalesEstimated = salesEstimated;
        Rent = rent;
    }

    public DateTime PeriodStart { get; private set; }
    public double? PickedKgs { get; private set; }
    /// <summary>
    /// Converts kilograms to tonnes, so 2500 kg gives 2.5.
    /// </summary>
    public double? PickedTonnes => (PickedKgs == null) ? null : (PickedKgs/1000);
    public double? PickedRubbishKgs { get; private set; }

    /// <summary>
    /// A fraction of picked weight: 50 kg rubbish from 1000 kg picked gives 0.05, not 5.
    /// </summary>
    public double? PickedRubbishPercent =>
        (PickedRubbishKgs == null || PickedKgs == null || PickedKgs <= 0)
            ? null
            : (PickedRubbishKgs / PickedKgs);
    
    public int? SoldPunnets { get; private set; }
    public int? SoldTrays { get; private set; }
    public double? PackedKgsPremium { get; private set; }
    public double? PackedKgsBGrade { get; private set; }
    public double? PackedKgsSeconds { get; private set; }

    /// <summary>
    /// This and the two grade ratios below share the same guard, so each returns null independently
    /// when its own packed weight is missing.
    /// </summary>
    public double? PackedPercentPremium =>
        (PackedKgsPremium == null || PickedKgs == null || PickedKgs <= 0)
            ? null
            : (PackedKgsPremium / PickedKgs);

    public double? PackedPercentBGrade =>
        (PackedKgsBGrade == null || PickedKgs == null || PickedKgs <= 0)
            ? null
            : (PackedKgsBGrade / PickedKgs);

    public double? PackedPercentSeconds =>
        (PackedKgsSeconds == null || PickedKgs == null || PickedKgs <= 0)
            ? null
            : (PackedKgsSeconds / PickedKgs);

    public double? PackShedWasteKgs { get; private set; }

    public double? PackShedWastePercent =>
        (PackShedWasteKgs == null || PickedKgs == null || PickedKgs <= 0)
            ? null
            : (PackShedWasteKgs / PickedKgs);

    /// <summary>
    /// Null if either waste figure is missing, so WastePercent is null too rather than counting a
    /// missing part as zero.
    /// </summary>
    public double? WasteKgs =>
        (PickedRubbishKgs == null || PackShedWasteKgs == null)
            ? null
            : (PickedRubbishKgs + PackShedWasteKgs);

    public double? WastePercent =>
        (WasteKgs == null || PickedKgs == null || PickedKgs <= 0)
            ? null
            : (WasteKgs / PickedKgs);

    public decimal? WagesPicking { get; private set; }
    public decimal? WagesPacking { get; private set; }
    /// <summary>
    /// Wages not booked to picking or packing, for example 1000 − 400 − 350 = 250; null if any of
    /// the three totals is missing.
    /// </summary>
    public decimal? WagesOther => (WagesTotal == null || WagesPicking == null) ? null :
                (((WagesTotal - WagesPicking) == null || WagesPacking == null) ? null :
                    ((WagesTotal - WagesPicking) - WagesPacking));
    public decimal? WagesTotal { get; private set; }
    public decimal? PackagingCost { get; private set; }
    public decimal? ProductionCost { get; private set; }
    public decimal? SalesGross { get; private set; }
    public decimal? SalesPremium { get; private set; }
    public decimal? SalesBGrade { get; private set; }
    public decimal? SalesSeconds { get; private set; }
    public decimal? Freight { get; private set; }
    public decimal? Royalties { get; private set; }
    public decimal? OtherSalesCharges { get; private set; }
    public decimal? SalesNet { get; private set; }
    public decimal? SalesEstimated { get; private set; }
    public decimal? Rent { get; private set; }

    /// <summary>
    /// Formats only the date as four-digit year, month and day joined by hyphens, so the time of
    /// day is dropped; it gives the same key as ProductionSummaryWeek.GenerateId.
    /// </summary>
    public static string GenerateId(ProductionSummaryWeek p) => p.WeekStarting.ToString("yyyy-MM-dd");
    /// <summary>
    /// Null when picked weight is missing or zero, and also when ProductionCost is null through
    /// lifted decimal division; 3000 over 1500 kg gives 2.
    /// </summary>
    public decimal? CostPerKilo => (PickedKgs ?? 0) > 0 ? ProductionCost / (decimal)PickedKgs!.Value : null;
    public decimal? ReturnPerKilo => (PickedKgs ?? 0) > 0 ? SalesEstimated / (decimal)PickedKgs!.Value : null;
    /// <summary>
    /// Null if either per-kilo value is null.
    /// </summary>
    public decimal? ProfitPerKilo => ReturnPerKilo - CostPerKilo;

    /// <summary>
    /// Missing rent counts as zero, but a missing sales or cost figure still makes the result null:
    /// 5000 − 3000 + 200 gives 2200.
    /// </summary>
    public decimal? GrossIncome => SalesEstimated - ProductionCost + (Rent ?? 0);
    /// <summary>
    /// Null unless estimated sales are positive; a null GrossIncome is then read as zero, so 2200
    /// over 5000 gives 0.44 but missing costs give 0.
    /// </summary>
    public double? GrossMargin => (SalesEstimated ?? 0) <= 0 ? null : (double?)(double)((GrossIncome ?? 0) / SalesEstimated!.Value);
}
