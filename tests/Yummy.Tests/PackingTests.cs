/*
 * Checks packing labels and packing view models. Punnet box tags and tray labels must encode to
 * fixed-length barcodes and parse back. A corrected issue count on a punnet issue sheet must emit
 * the difference as an event, and scanning a week's punnet events must pick its packers and punnet
 * types. Packaging costs must follow their effective dates, and a pallet tray line must survive an
 * unknown punnet type.
 */
using Yummy.Packing;

namespace Yummy.Tests;

public class PackingTests
{
    /// <summary>
    /// The expected length shows which layout each input takes; a null employee gives the
    /// 7-character one.
    /// </summary>
    [Theory]
    [InlineData(70, 12, 100, 1234, 10)] // two-digit type with a short sequence: must not be read as the 9 layout
    [InlineData(3, 10, 5000, 7, 9)]
    [InlineData(5, 12, 100, 1234, 8)]
    [InlineData(70, 12, 3, null, 7)]
    public void PunnetBoxTag_each_layout_parses_back(int type, int qty, int seq, int? emp, int length)
    {
        var label = new PunnetBoxTag(type, qty, seq, emp).GetBarcode().Value;

        var box = PunnetBoxTag.ParseLabel(label);

        Assert.Equal(length, label.Length);
        Assert.Equal((type, qty, (int?)seq, emp), (box.PunnetTypeId, box.Qty, box.Sequence, box.EmployeeId));
    }

    [Fact]
    public void PunnetBoxTag_rejects_bad_input()
    {
        // A tag that has an employee but no sequence is rejected.
        Assert.Throws<ArgumentOutOfRangeException>(() => new PunnetBoxTag(1, 1, null, 5));
        // Six characters match no layout.
        Assert.Throws<ArgumentOutOfRangeException>(() => PunnetBoxTag.ParseLabel("123456"));
        Assert.Throws<OverflowException>(() => PunnetBoxTag.MakePunnetBoxTag(new PunnetBoxTag(1, 3844, 1, 1)));
    }

    [Fact]
    public void TrayLabel_round_trips_and_prints_Z_for_O()
    {
        // 23 is written as three base-34 digits with '1' as zero, giving 0, 0, 23; 23 falls on the
        // O place and is printed as Z.
        var label = TrayLabelViewModel.MakeAPackTrayLabel34(23, 45, 6789).Value;

        var parsed = TrayLabelViewModel.ParseLabel(label);

        Assert.Equal(8, label.Length);
        Assert.StartsWith("11Z", label);
        Assert.Equal((true, 23, 45, 6789), parsed);
    }

    [Fact]
    public void TrayLabel_rejects_bad_input()
    {
        // A literal O is refused, since only Z stands for it, and seven characters are too short.
        Assert.False(TrayLabelViewModel.ParseLabel("11O11111").validParse);
        Assert.False(TrayLabelViewModel.ParseLabel("1111111").validParse);
        // 39304 = 34³, one more than three base-34 digits can hold.
        Assert.Throws<OverflowException>(() => TrayLabelViewModel.MakeAPackTrayLabel34(39304, 1, 1));
    }

    [Fact]
    public void A_corrected_issue_count_on_a_past_day_is_sent_as_the_difference_at_noon()
    {
        var pun = new Yummy.List.PunnetType(3, "Punnet 250g", "P250", 250, 10, false, 1, null, "", "", false, "punnet", "tray", "STRW");
        var day = new DateTime(2024, 3, 5);
        // 9 punnets of type 3 issued at 9:00 on that day.
        var issued = new Yummy.Packing.PunnetIssue.PackingPunnet(Guid.NewGuid(), 1, day.AddHours(9), "shed", 3, 9, false, false, null, null, null, null);
        var week = new Yummy.Packing.PunnetIssue.EmployeePunnetIssueWeek(day.AddDays(-1), 1, "Ann", null,
            Yummy.Packing.PunnetIssue.PunnetCountViewModel.GetEmptyCounts([pun]),
            [new Yummy.Packing.PunnetIssue.DailyIssueViewModel(day, Yummy.Packing.PunnetIssue.PunnetCountViewModel.GetIssues([issued], [pun]))],
            Yummy.Packing.PunnetIssue.PunnetCountViewModel.GetEmptyCounts([pun]), "user", "station", "org");
        var sent = new List<Yummy.Types.IEnvelope<Yummy.Types.IYummyEvent>>();
        week.Changed.Subscribe(sent.Add);

        // Setting the override to 12 sends 12 - 9 = 3 at noon of the issue day and updates the
        // packed total.
        week.IssueDays[0].Issues[0].Override = 12;

        var ev = Assert.IsType<Yummy.Packing.PunnetIssue.PunnetsIssuedEvent>(Assert.Single(sent).TBody);
        Assert.Equal((3, day.AddHours(12)), (ev.Quantity, ev.IssuedAt.DateTime));
        Assert.Equal(12, week.Packed[0].Count);
    }

    [Fact]
    public void A_nought_opening_puts_a_packer_and_a_punnet_type_on_the_week_but_a_closing_alone_does_not()
    {
        // Add packer and Add punnet rest on this: the sheet's packers and columns come from the week's events.
        var pun = new Yummy.List.PunnetType(3, "Punnet 250g", "P250", 250, 10, false, 1, null, "", "", false, "punnet", "tray", "STRW");
        var monday = new DateTime(2024, 3, 4);
        var employees = new[] { new Yummy.Employees.EmployeeSummary(1, "Ann", "Lee", null, true, 7, null, null), new Yummy.Employees.EmployeeSummary(2, "Bob", "Ng", null, true, 7, null, null) };
        // The first event is packer 1's opening of 0 and the second is packer 2's closing of 4.
        // Only the opening adds the packer and the type.
        var events = new[]
        {
            new Yummy.Packing.PunnetIssue.PackingPunnet(Guid.NewGuid(), 1, monday.AddHours(1), "shed", 3, 0, true, true, null, null, null, null),
            new Yummy.Packing.PunnetIssue.PackingPunnet(Guid.NewGuid(), 2, monday.AddHours(23), "shed", 3, 4, true, false, null, null, null, null),
        };

        var config = Yummy.Packing.PunnetIssue.PissuTools.ScanForConfig(Yummy.Types.YummyWeek.FromDate(monday), employees, [pun], events);

        Assert.Equal([1], config.Packers.Select(p => p.EmployeeId));
        Assert.Equal([3], config.PunnetTypes.Select(p => p.PunnetTypeId));
        var week = Assert.Single(Yummy.Packing.PunnetIssue.EmployeePunnetIssueWeek.FromEvents(config, events, [], "user", "station", "org"));
        Assert.Equal(0, week.Openings[0].Count);
    }

    [Fact]
    public void A_new_packaging_cost_applies_on_its_own_effective_date()
    {
        var costs = new[] { new PackagingCost(new DateTime(2024, 3, 1), 3, 1.00m, 0.10m), new PackagingCost(new DateTime(2024, 3, 10), 3, 1.50m, 0.20m) };
        var day10 = new DateTime(2024, 3, 10);

        // A cost whose effective date is the day itself applies, so on 10 March the 1.50 outer and
        // 0.20 inner costs replace 1.00 and 0.10.
        Assert.Equal(((decimal?)1.50m, (decimal?)0.20m), (PackagingCost.GetOuterCost(3, day10, costs), PackagingCost.GetInnerCost(3, day10, costs)));
    }

    [Fact]
    public void A_pallet_tray_of_a_punnet_type_not_in_the_list_still_makes_its_line()
    {
        var pun = new Yummy.List.PunnetType(3, "Punnet 250g (old)", "P250", 250, 10, false, 1, null, "", "", false, "punnet", "tray", "STRW");
        var pallet = new Pallet(null, null, Guid.NewGuid(), DateTimeOffset.Now, "Shed1", "user", null, null, "GRO", DateTime.Today, null, null, null, "", []);
        var tray = new PalletTray(null, Guid.NewGuid(), 9, Guid.NewGuid(), "XL", "Firsts", 36, null, null);

        // The tray holds punnet type 9 while the list has only type 3, so the description is null
        // but the tray count of 36 is kept.
        var line = PalletTrayViewModel.FromPalletTray(pallet, tray, [pun], []);

        Assert.Equal(((string?)null, (int?)36), (line.PunnetTypeDescription, line.TrayCount));
    }
}
