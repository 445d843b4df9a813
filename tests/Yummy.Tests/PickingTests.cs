/*
 * Tests how a weighed batch is spread over scanned pick boxes and how unit rates come from a day
 * total. The three tray definitions overlap in tray numbers, so SetWeights must choose definitions
 * by the division passed to it. Box builds a box for worker tag 7 from one definition, and each
 * test then sets weights for a batch of two boxes.
 */
using Yummy.Picking;
using Yummy.Work;

namespace Yummy.Tests;

public class PickingTests
{
    // trays 1-100 hold 10 kg and weigh 1 kg empty; trays 101-200 hold 5 kg and weigh 0.5 kg
    static readonly TrayDefinition Big = new(1, 1, 100, "Big tray", "Tray", 1f, false, null, null, null, 10m, "STRW", null, false);
    /// <summary>
    /// Small's empty weight and expected fruit are half of Big's, which sets the 10 : 5 split
    /// below.
    /// </summary>
    static readonly TrayDefinition Small = new(2, 101, 200, "Small tray", "Half", 0.5f, false, null, null, null, 5m, "STRW", null, false);
    /// <summary>
    /// Same numbers 1 to 100 as Big but in RASP with different weights, so using it in place of Big
    /// would change every result.
    /// </summary>
    static readonly TrayDefinition OtherDivision = new(3, 1, 100, "Raspberry tray", "Rasp", 2f, false, null, null, null, 50m, "RASP", null, false);
    /// <summary>
    /// OtherDivision is listed first so a lookup that ignored the division would meet it before
    /// Big.
    /// </summary>
    static readonly TrayDefinition[] Defs = [OtherDivision, Big, Small];

    static ScannedPickBox Box(TrayDefinition def) => ScannedPickBox.FromWorkerTag(new WorkerTag(7, 1), def, 3);

    [Fact]
    public void Batch_weight_is_spread_over_trays_by_expected_fruit()
    {
        var boxes = new[] { Box(Big), Box(Small) };

        // 40 gross - 10 cage - 1.5 empty trays = 28.5 kg of fruit, shared 10 : 5 (the RASP
        // definition of the same tray numbers is not used)
        ScannedPickBox.SetWeights(boxes, 40, 10, Defs, "STRW");

        // 28.5 kg split 10 : 5 gives 19 and 9.5.
        Assert.Equal(19f, boxes[0].NetWeight, 3);
        Assert.Equal(9.5f, boxes[1].NetWeight, 3);
    }

    [Fact]
    public void Weight_spreading_follows_fill_and_falls_back_to_even_shares()
    {
        var part = new[] { Box(Big), Box(Big) };
        // Net of 31 − 2 cage − 2 empty trays = 27 kg comes out as 18 and 9, so the second box's
        // fill gives it half the first's share.
        part[1].SetFill(1, 2, 10f);
        ScannedPickBox.SetWeights(part, 31, 2, Defs, "STRW");
        Assert.Equal(18f, part[0].NetWeight, 3);
        Assert.Equal(9f, part[1].NetWeight, 3);

        var unweighed = new[] { Box(Big), Box(Big) };
        // With both nets zeroed, 22 − 0 − 2 = 20 kg is shared evenly as 10 and 10.
        foreach (var b in unweighed) b.SetNet(0);
        ScannedPickBox.SetWeights(unweighed, 22, 0, Defs, "STRW");
        Assert.Equal((10f, 10f), (unweighed[0].NetWeight, unweighed[1].NetWeight));
    }

    [Fact]
    public void Rates_from_a_total_for_a_day_with_no_kilos_are_left_empty()
    {
        var day = new DailyPickingStatsVM(DateTime.Today, "STRW", "Strawberries", 1, "North",
            [new PickingUnitStatsVM(new PickingUnitStats(1, "Tray", 0m, 0m, 0m, 0, null, "Tray", null))], 2024);

        // The unit has 0 kg to spread the 200 over, so its rate must stay null.
        DailyPickingStatsVM.SetUnitRatesFromTotal(day, 200m, [("Tray", 1m)]);

        Assert.Null(Assert.Single(day.UnitStats).Rate);
    }
}
