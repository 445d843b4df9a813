/*
 * Checks the pure algorithms on small hand-built data in one season starting 1 July 2024. It
 * covers field production rolled into weeks and a week-by-field matrix, punnet sales, packout and
 * charges by week, contractor bills spread over wage lines, and tray packers ranked by weight. The
 * helpers fix every argument a test does not care about.
 */
using Yummy.Agronomy;
using Yummy.Contractors;
using Yummy.Financial;
using Yummy.List;
using Yummy.Packing;
using Yummy.Payroll;
using Yummy.Performance;
using Yummy.Sales;
using Yummy.Types;
using AlgAgronomy = Yummy.Alg.Agronomy;
using AlgPerformance = Yummy.Alg.Performance;
using Yummy.Alg;

namespace Yummy.Alg.Tests;

public class AlgTests
{
    static readonly YummySeason Season = new(new YummyYear(2024), 7);          // starts 1 July 2024
    static readonly YummyWeek Week1 = YummyWeek.FromDate(Season.SeasonStartDate);

    static Field F(int n, int? plants) => new(2024, n, null, null, plants, null, 1, "Block " + n);

    [Fact]
    public void Field_production_by_week_and_field()
    {
        // Field 2 has no plant count and gets the average of the known ones, (1000 + 3000) / 2 =
        // 2000.
        var fields = AlgAgronomy.FillMissingPlantsWithAverage([F(1, 1000), F(2, null), F(3, 3000)]).ToArray();
        Assert.Equal([1000, 2000, 3000], fields.Select(f => f.NumPlants!.Value));

        // days 0 and 1 fall in week 1, day 7 in week 2
        var days = new[] { new FieldProductionDay(0, 1, 100, 10), new FieldProductionDay(1, 1, 50, null), new FieldProductionDay(1, 2, 30, 5), new FieldProductionDay(7, 3, 40, 0) };
        var weeks = AlgAgronomy.FieldProductionDaysToWeeks(days, Season).ToList();
        // One row per field and week: fields 1 and 2 in week 1, field 3 in week 2.
        Assert.Equal(3, weeks.Count);
        var field1 = weeks.Single(w => w.FieldNumber == 1);
        // Field 1 weighs 100 + 50 = 150; its rubbish is 10, and the null on day 1 adds nothing.
        Assert.Equal((Week1, 150.0, 10.0), (field1.Week, field1.Weight, field1.RubbishWeight));

        var matrix = AlgAgronomy.FieldProductionWeeksToMatrix(weeks, fields).ToList();
        Assert.Equal(2, matrix.Count);
        // Rows are weeks and columns follow the fields' order, with packable as weight less
        // rubbish: 150 - 10 = 140 and 30 - 5 = 25. Field 3 has nothing in week 1.
        Assert.Equal([140.0, 25.0, 0.0], matrix[0].PackableArray);
        Assert.Equal([0.0, 0.0, 40.0], matrix[1].PackableArray);
    }

    static PunnetType Punnet(int id, int grams, bool seconds = false) =>
        new(id, "P" + id, "P" + id, grams, 8, seconds, id, 1m, "", "", false, "punnet", "tray", "STR");

    static Sale SaleOn(DateTime day, PalletTray[] trays, params SaleCharge[] charges) => new("G", 1, Guid.NewGuid(), day, day, "me", "me", 1, 1, null,
        day, null, null, [new Pallet(null, 1, Guid.NewGuid(), day, "st", "me", 1, null, "G", day, null, null, null, null, trays)],
        null, day, null, null, null, null, charges, null, null, null, [], null);

    static PalletTray Tray(int punnet, int count, string grade = "Firsts") => new(null, Guid.NewGuid(), punnet, Guid.Empty, "L", grade, count, 20m, null);

    [Fact]
    public void Punnet_sales_packout_and_charges_by_week()
    {
        PunnetType[] types = [Punnet(1, 250), Punnet(2, 500), Punnet(3, 250, seconds: true)];
        var saleDays = new[] { new PunnetSaleDay(0, 2, 10, 0, 200m), new PunnetSaleDay(2, 2, 5, 1, 80m), new PunnetSaleDay(8, 1, 4, 0, 60m) };
        var used = SalesReporting.UsedPunnetTypes(saleDays, types);
        // Type 3 is never sold, so only types 1 and 2 are kept, and they set the column order
        // below.
        Assert.Equal([1, 2], used.Select(p => p.PunnetTypeId));

        var matrix = SalesReporting.PunnetSaleWeeksToMatrix(SalesReporting.PunnetSaleDaysToWeeks(saleDays, Season), used).ToList();
        Assert.Equal(Week1, matrix[0].Week);
        // Type 2 in week 1 sells 10 + 5 = 15 trays, one of them unpriced, for 200 + 80 = 280. Type
        // 1 sells only on day 8, which falls in week 2.
        Assert.Equal([0, 15], matrix[0].TraysSold);
        Assert.Equal([0, 1], matrix[0].TraysUnpriced);
        Assert.Equal([0m, 280m], matrix[0].Sales);
        Assert.Equal([4, 0], matrix[1].TraysSold);

        var day = Week1.Date.AddDays(2);
        var sales = new[] { SaleOn(day, [Tray(1, 10), Tray(3, 2), Tray(2, 1, "Seconds")], new SaleCharge(Guid.NewGuid(), null, 1, 1, "investor", 5m, false),
            new SaleCharge(Guid.NewGuid(), null, 1, 2, "commission", 7m, false), new SaleCharge(Guid.NewGuid(), null, 1, 4, "crates", 3m, false)) };
        var packout = SalesReporting.BreakPackoutWeekly(sales, [Week1, Week1.GetNextWeek()], types);
        Assert.Equal([10], packout[0].Item2.Select(t => t.TrayCount));          // usable
        // Type 3 is a seconds punnet and the type 2 tray is graded Seconds, so both count as
        // seconds; only the 10 first-grade type 1 trays are usable.
        Assert.Equal([2, 1], packout[0].Item4.Select(t => t.TrayCount));        // seconds by punnet type or by grade
        Assert.Empty(packout[1].Item2);
        // 10 trays x 8 punnets x 250 g
        Assert.Equal(20.0, SalesReporting.CalculateKgs(packout[0].Item2, types));

        var charges = SalesReporting.CalculateWeeklyCharges(sales, [Week1]);
        // Each charge lands in its own slot: 5 in Item2, 7 in Item3, 3 in Item4.
        Assert.Equal((5m, 7m, 3m), (charges[0].Item2, charges[0].Item3, charges[0].Item4));
    }

    static Contractor Employer(int id, decimal commission, decimal workCover) => new(id, "C" + id, null, commission, workCover, false, null, "x", "x", null,
        "C" + id, null, null, null, null, null, null, null, null, null, "1", null, null, false, false, true, null, null, false, null, "C" + id, false, null);

    [Fact]
    public void Contractor_weekly_costs_spread_the_bill_over_gross_wage_lines()
    {
        // Contractor 1 (10% commission): picking 600 at location 1 and 400 at 2, super 100, tax 150.
        // Bill: gross 1000 + super 100 + commission 100 = 1200, spread over the gross lines only.
        var week = Week1;
        var costs = new[]
        {
            new PayrollContractorWeeklyCost(1, week, 0.1m, [new LocationCost("Picking", 1, 600m), new LocationCost("Picking", 2, 400m),
                new LocationCost("Super", 1, 100m), new LocationCost("Tax", 1, 150m)]),
            new PayrollContractorWeeklyCost(2, week, 0m, [new LocationCost("Picking", 2, 100m), new LocationCost("Packing", 1, 50m)]),
        };
        var result = PayrollContractorFunctions.PayrollContractorWeeklyCostsToBusinessPayrollCosts([Employer(1, 0.1m, 0m), Employer(2, 0m, 0m)], costs).ToList();

        // The Super and Tax lines give no expense rows of their own.
        Assert.Equal(["Picking", "Packing"], result.Select(r => r.Expense));
        var picking = result[0];
        Assert.Equal([1, 2], picking.LocationCosts.Select(l => l.LocationId));
        // Contractor 1's bill of 1200 is split by gross share, 600/1000 and 400/1000, giving 720
        // and 480. Contractor 2 has no commission or super, so its 100 at location 2 is added
        // unchanged.
        Assert.Equal([720m, 480m + 100m], picking.LocationCosts.Select(l => l.Cost));
        Assert.Equal([50m, 0m], result[1].LocationCosts.Select(l => l.Cost));

        var expenses = Finance.ExpandToStandardSet(FsPayrollCosts.ToExpenseCosts(result).ToArray(), ["Picking", "Packing", "Trimming"]);
        // Picking totals 720 + 580 = 1300. Trimming has no costs and is added with 0 to complete
        // the standard set.
        Assert.Equal([1300m, 50m, 0m], expenses.Select(e => e.Cost));
    }

    [Fact]
    public void Tray_packers_are_ranked_by_packed_and_waste_kgs()
    {
        var day = new DateTime(2024, 7, 2);
        PunnetType[] types = [Punnet(1, 250), Punnet(2, 500)];
        var packers = new[] { new EmptyTrayPacker(day, 1, 8, 0, 0, 10, "C", "Ann", 1), new EmptyTrayPacker(day, 2, 8, 0, 0, 10, "C", "Bo", null) };
        var details = new[] { new TrayPackerDetail(day, 1, 1, 10), new TrayPackerDetail(day, 2, 2, 10), new TrayPackerDetail(day, 2, 9, 3) };

        var ranked = AlgPerformance.AssembleTrayPackerPerformance(types, packers, details);

        // Bo (2) ranks above Ann (1) because 40 kg beats 20 kg.
        Assert.Equal([2, 1], ranked.Select(p => p.EmployeeId));
        Assert.Equal(40.0, ranked[0].PackedKgs);                     // 10 trays x 8 x 500 g; unknown punnet type 9 weighs nothing
        // 10 + 3 trays; the trays of the unknown type are counted but not weighed.
        Assert.Equal(13, ranked[0].TotalTrays);
        // Ann packs 10 trays x 8 punnets x 250 g.
        Assert.Equal(20.0, ranked[1].PackedKgs);
    }
}
