using Yummy.Performance;
using Yummy.Picking;

namespace Yummy.Tests;

public class PickerPayTests
{
    // 8.5 hours clocked, half an hour lunch: 8 hours picking.
    static PerfPickerUnits Day() =>
        new(new DateTime(2024, 3, 5), 7, [("Tray", 60m, 1m, 12f, 48f), ("Punnet", 10m, 0m, 4f, 40f)], 8.5, 0.5f, 0, 1, "Farm", "Pat");

    static readonly (string, decimal?, int)[] Rates = [("tray", 2m, PayBy.KgsPicked), ("Punnet", 0.5m, PayBy.InnerContainers)];

    [Fact]
    public void Picker_pay_is_each_unit_by_its_pay_by_times_its_rate()
    {
        var pay = new PerfPickerPayUnits(Day(), 15m, 25m, 30m);
        pay.SetPayRate(Rates);

        Assert.Equal(60m * 2m + 40m * 0.5m, pay.Pay);
        Assert.Equal(140m / 8m, pay.PayPerHour);
        Assert.Equal(70.0 / 8.0, pay.KgsPerHour);
    }

    [Fact]
    public void Picker_pay_floor_lunch_and_missing_rates()
    {
        var pay = new PerfPickerPayUnits(Day(), 25m, 25m, 30m);
        Assert.Null(pay.Pay);                       // no rates set yet

        pay.SetPayRate(Rates);
        Assert.Equal(200m, pay.Pay);                // 8 h at the minimum wage beats 140 piece pay

        pay.SetLunch(1.5f);                         // 7 hours picking
        Assert.Equal(175m, pay.Pay);

        pay.SetPayRate([("Tray", 2m, PayBy.KgsPicked), ("Punnet", null, PayBy.InnerContainers)]);
        Assert.Null(pay.Pay);                       // a unit without a rate leaves pay unknown
        Assert.Null(pay.PayPerHour);
    }
}
