/*
 * Builds one income record per cultivar and season by combining sales and picking production.
 * CompileFromData turns sales into per-cultivar totals using estimated weekly prices, and turns
 * production into picked weight through the supplied grid function. It then joins the two on
 * cultivar Guid and adds each cultivar's plant count from the fields. The computed properties
 * derive per-plant and per-kg figures, returning 0 rather than dividing by zero.
 */
using Yummy.Agronomy;
using Yummy.List;
using Yummy.Sales;
using Yummy.Types;

namespace Yummy.Financial;

/// <summary>
/// Cultivar income record by year and cultivar
/// </summary>
public class CultivarIncome
{
    // For serialization
    private CultivarIncome()
    {
    }

    public CultivarIncome(
        int season,
        Guid cultivarGuid,
        string cultivar,
        int plants,
        double netWeight,
        decimal sales,
        decimal? soldWeight = 0)
    {
        Season = season;
        CultivarGuid = cultivarGuid;
        Cultivar = cultivar;
        Plants = plants;
        NetWeight = netWeight;
        Sales = sales;
        SoldWeight = soldWeight;
    }

    public int Season { get; private set; }
    public Guid CultivarGuid { get; private set; }
    public string? Cultivar { get; private set; }
    public int Plants { get; private set; }
    public double NetWeight { get; private set; }
    public decimal? SoldWeight { get; private set; }
    public decimal Sales { get; private set; }
    /// <summary>
    /// Zero plants gives 0 instead of throwing a decimal divide-by-zero.
    /// </summary>
    public decimal IncomePerPlant => Plants == 0 ? 0 :  Sales / Plants;
    /// <summary>
    /// Scales NetWeight by 1000 and truncates, so 2.5 over 3 plants gives 2500 / 3 = 833.33, which
    /// becomes 833.
    /// </summary>
    public int GramsPerPlant=> Plants == 0 ? 0 : (int)(NetWeight * 1000 / Plants);
    /// <summary>
    /// A null SoldWeight counts as 0, so the result is 0 rather than null.
    /// </summary>
    public int GramsPerPlantSold => Plants == 0 ? 0 : (int)(SoldWeight.GetValueOrDefault() * 1000 / Plants);
    /// <summary>
    /// NetWeight is converted to decimal before dividing, so the division stays in decimal
    /// arithmetic.
    /// </summary>
    public decimal IncomePerKg => NetWeight == 0 ? 0 : Sales / (decimal)NetWeight;

    /// <summary>
    /// Joins the season number and the Guid's default text form with a hyphen.
    /// </summary>
    public static string GenerateId(int season, Guid cultivarGuid)
    {
        return $"{season}-{cultivarGuid}";
    }

    public static IEnumerable<CultivarIncome> CompileFromData(
        Sale[] sales,
        IEnumerable<FieldProductionDay> prod,
        IEnumerable<PunnetType> punnetTypes,
        IEnumerable<Cultivar> cultivars,
        IEnumerable<Field> fields,
        YummySeason season,
        Func<IEnumerable<FieldProductionDay>, Field[], YummySeason, IEnumerable<PickedFieldsDay>> prodToGrid)
    {
        // Work out the sales
        var estimatedWeeklyPrices = Sale.EstimateWeeklyPrices(sales, punnetTypes);
        // Prices are estimated from all sales first, so sales can be valued per cultivar against
        // those weekly estimates.
        var cultivarSales = Sale.SumCultivarSales(sales.ToArray(), estimatedWeeklyPrices.ToList(), cultivars);

        // Get the picked kgs per cultivar for the year, by production and yield estimates.
        var grid = prodToGrid(prod, fields.ToArray(), season);
        // The season and field array passed to prodToGrid shape the grid that picked weight is
        // taken from.
        var pickedCultivars = PickedCultivar.FromProduction(grid, cultivars, fields);

        // Cultivars seen in sales and in production are collected separately so that either source
        // alone still yields a record.
        var cultivarsFromSales = cultivarSales.Select(a => a.cultivar);
        var cultivarsFromProduction = pickedCultivars.Select(a => a.Cultivar);

        // Collate all cultivars so we capture both sales and produced only cultivars
        var combinedCultivars = cultivarsFromSales.Union(cultivarsFromProduction);
        var res = new List<CultivarIncome>();
        foreach (var cult in combinedCultivars)
        {
            // Plant count adds up every field planted with this cultivar, counting a field with no
            // NumPlants as 0.
            var fieldHit = fields.Where(a => a.CultivarId == cult.CultivarGuid).Sum(b => b.NumPlants ?? 0);

            // Get the production for this cultivar, returns null if not found
            var prodfind = pickedCultivars.FirstOrDefault(a => a.Cultivar.CultivarGuid == cult.CultivarGuid);

            // Get the sales for this cultivar, returns default values if not found
            var salesFind = cultivarSales.FirstOrDefault(a => a.cultivar.CultivarGuid == cult.CultivarGuid);

            // A cultivar with sales but no production gets a picked weight of 0.
            var weight = prodfind is null ? 0 : prodfind.PickedWeight;
            // When no sales match, FirstOrDefault returns the default tuple, so sale is 0 and
            // soldWeight takes its type's default.
            var sale = salesFind.Item2;
            var soldWeight = salesFind.Item3;
            // The record's season is the calendar year in which the season starts.
            var entry = new CultivarIncome(
                season.SeasonStartDate.Year,
                cult.CultivarGuid,
                cult.Description,
                fieldHit,
                weight,
                sale,
                soldWeight);

            res.Add(entry);
        }

        return res;
    }
}
