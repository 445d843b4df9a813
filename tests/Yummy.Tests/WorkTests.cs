/*
 * Tests clock consolidation, timesheet row editing and tag unassigning. Clock builds a raw clock
 * record for one employee at an hour offset on the test day. Consolidate pairs each clock-on with
 * the employee's next clock-off by time rather than by input order, and it requires an activity
 * coded CLOCKOFF among those it is given.
 */
using System.Globalization;
using Yummy.Employees;
using Yummy.List;
using Yummy.Work;

namespace Yummy.Tests;

public class WorkTests
{
    /// <summary>
    /// Activity ids used for clocks; only ClockOff carries the CLOCKOFF code.
    /// </summary>
    const int Picking = 10, ClockOff = 99;
    static readonly DateTime Day = new(2024, 3, 5);
    static readonly TimesheetActivity[] Activities =
    [
        new(Picking, "", "Picking", 1, "STRW", "", false, false, "Field", false, "org"),
        new(ClockOff, "CLOCKOFF", "Clock off", 2, "STRW", "", false, false, "Field", false, "org"),
    ];

    static RawTimesheetRecord Clock(int employeeId, double hour, int activityId, double? lunch = null) =>
        new(null, Guid.NewGuid(), employeeId, Day.AddHours(hour), "shed", activityId, lunch, false, null);

    static TimesheetRecordSummary[] Consolidate(params RawTimesheetRecord[] clocks) =>
        RawTimesheetRecord.Consolidate(clocks, Array.Empty<EmployeeSummary>(), Activities, Array.Empty<Location>()).ToArray();

    [Fact]
    public void Clock_ons_pair_with_the_next_clock_off()
    {
        // The afternoon pair is passed first, yet the results come back in time order.
        var recs = Consolidate(
            Clock(1, 13, Picking), Clock(1, 17, ClockOff),
            Clock(1, 8, Picking), Clock(1, 12, ClockOff, lunch: 0.5));

        Assert.Equal(2, recs.Length);
        Assert.Equal((Day.AddHours(8), Day.AddHours(12)), (recs[0].ClockOn!.Value, recs[0].ClockOff!.Value));
        // The 0.5 hour lunch on the clock-off is reported as 30 minutes.
        Assert.Equal(30.0, recs[0].LunchTime);
        Assert.Equal((Day.AddHours(13), Day.AddHours(17)), (recs[1].ClockOn!.Value, recs[1].ClockOff!.Value));
        Assert.Equal(Picking, recs[0].Activity.Id);
    }

    [Fact]
    public void Unpaired_clocks_stay_open()
    {
        // a later clock-on owns the clock-off; a clock-off before any clock-on has no start
        var recs = Consolidate(Clock(1, 6, ClockOff), Clock(1, 8, Picking), Clock(1, 9, Picking), Clock(1, 10, ClockOff));

        Assert.Equal(3, recs.Length);
        Assert.Null(recs[0].ClockOff);
        Assert.Equal(Day.AddHours(10), recs[1].ClockOff);
        Assert.Null(recs.Last().ClockOn);
        Assert.Equal(Day.AddHours(6), recs.Last().ClockOff);
    }

    [Fact]
    public void Consolidate_needs_a_clock_off_activity()
    {
        // Only the picking activity is given, with no CLOCKOFF activity to pair against.
        Assert.Throws<InvalidOperationException>(() =>
            RawTimesheetRecord.Consolidate([Clock(1, 8, Picking)], [], [Activities[0]], []).ToArray());
    }

    [Fact]
    public void Saving_a_timesheet_row_gives_its_change_event_unless_both_times_are_blank()
    {
        var rec = new TimesheetRecord(7, 1, Picking, Day.AddHours(8), Day.AddHours(12), 0.5f, false, null, null, null, null, false, "shed", null, null);
        // Editing must be on for Save to commit the typed finish time.
        var row = new TimesheetRecordVM(rec, null, null, Activities, []) { IsEditing = true };
        row.FinishTimeText = "13:00";

        // Save writes 13:00 back into the record and returns the change event for record id 7.
        var (saved, evt) = row.Save();

        Assert.True(saved);
        Assert.False(row.IsEditing);
        Assert.Equal(7, evt.TimesheetRecordId);
        Assert.Equal(Day.AddHours(13), rec.FinishedAt!.Value.DateTime);

        // Under a month-first culture the day-first text still reads back as 5 March.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
        // Assigning StartText to itself sends the text back through parsing under en-US.
        row.StartText = row.StartText;
        row.FinishText = "5/03/2024 13:30";
        CultureInfo.CurrentCulture = culture;
        Assert.Equal((Day.AddHours(8), Day.AddHours(13.5)), (row.StartTime, row.FinishTime));

        row.StartTime = null;
        row.FinishTime = null;
        // With both times blank, Save gives no event.
        Assert.Equal((false, null), row.Save());
    }

    [Fact]
    public void An_employee_with_only_a_clock_off_keeps_it_as_a_record_with_no_start()
    {
        // employee 2 clocked on before the period that was read
        var recs = Consolidate(Clock(1, 8, Picking), Clock(2, 12, ClockOff));

        Assert.Equal(2, recs.Length);
        Assert.Equal(((DateTime?)null, (DateTime?)Day.AddHours(12)), (recs[1].ClockOn, recs[1].ClockOff));
    }

    [Fact]
    public void Unassigning_a_tag_with_no_region_when_every_location_has_one_changes_nothing()
    {
        var north = new Location(1, "North", null, "North", null, null, null, false);
        var model = TagNumberDomainModel.Create([north], [new TagNumber(5, 12, 101, "North")]);

        // The tag has no region while North has one, so the model's single region keeps tag 12
        // unchanged.
        model.Apply(new TagUnassignedEvent(Guid.NewGuid(), new TagNumber(6, 12, 102, null!)));

        Assert.Equal(12, Assert.Single(Assert.Single(model.TagNumberRegions).Tags).Number);
    }
}
