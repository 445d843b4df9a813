/*
 * Checks the CSV output of the performance, pick and pack history, and field kgs reporters. Picker
 * builds one worker with a single 8:00 to 16:30 timesheet entry, half an hour off and one Tray
 * unit paid 2 per kg. It attaches a work session for the given activity and location and wraps the
 * worker with an award, so that pay, rates and top-ups are worked out. The reporters that write
 * files are created on a fresh temp folder and return a path that is read back.
 */
using Yummy.Agronomy;
using Yummy.Logging;
using Yummy.Packing;
using Yummy.Performance;
using Yummy.Work;

namespace Yummy.Reporter.Tests;

public class PerformanceAndFieldTests
{
    static readonly DateTime Day = new(2024, 3, 5);

    // 8 hours at 25/h; 150 kg at 2/kg = 300 piece pay
    static PerfWorkerPay Picker(int id, string name, decimal kgs, int activityId = 11, string activityName = "Picking", int locationId = 1, string locationName = "North Farm")
    {
        // Hours are 16.5 - 8 - 0.5 = 8, and the 25 is the hourly rate that sets the floor the
        // totals top up to.
        var worker = new PerfWorker(id, name, 7, null, "Berry Labour",
            [new PerfWorkerUnit(1, "Tray", [new PayVariantQuantity(PayBy.KgsPicked, "kg", kgs)], 2m, PayBy.KgsPicked)], [],
            [new WorkerTime(id, 10, Day.AddHours(8), true, Day.AddHours(16.5), true, 0.5m, 1, "STR", 1, true)],
            25m, null, 100, true, true);
        worker.SetSession(new WorkSession(10, "Pick", Day, "STR", "Strawberries", locationId, locationName, activityId, activityName, 7, "Berry Labour", [], 2,
            Day.AddHours(8), Day.AddHours(16.5), false, WorkSourceTable.Timesheet));
        return new PerfWorkerPay(worker, new HortAward2022());
    }

    [Fact]
    public async Task Performance_csv()
    {
        var records = new[] { Picker(101, "Ann Lee", 150m), Picker(102, "Bo Ray", 50m) };
        var reporter = await PerfReporter.Create(Sample.TempFolder(), new EmptyLogger());
        Assert.Equal(["totals", "items"], reporter.ReportNames);

        // The result is nullable, hence the !. The three lines are the header plus one per worker.
        var totals = File.ReadAllLines((await reporter.RunReport("totals", records, "perf.csv"))!);
        Assert.Equal(3, totals.Length);
        Assert.StartsWith("Date,ID,Employee Name,Pay,Hours,$/hr,Items/hr,Top Up,Score,Experience,kgs (Tray-Picking-STR),Pay (Tray),Employer", totals[0]);
        // 150 kg × 2 = 300 pay; 300 / 8 h = 37.5 per hour; 150 / 8 = 18.75 kg per hour. There is
        // no top-up, since 300 is above 8 × 25 = 200.
        Assert.StartsWith("05/03/2024,101,Ann Lee,300,8,37.5,18.75,0,", totals[1]);
        // 50 kg earns 100, so 100 is added to reach 200, which makes $/hr 200 / 8 = 25 and items
        // per hour 50 / 8 = 6.25.
        Assert.StartsWith("05/03/2024,102,Bo Ray,200,8,25,6.25,100,", totals[2]);   // topped up to the hourly floor

    }

    [Fact]
    public async Task Performance_csv_puts_each_worker_only_under_the_columns_of_their_own_activity()
    {
        // Ann and Cy pick at two farms, Bo weeds: one column pair a division and activity
        var records = new[] { Picker(101, "Ann Lee", 150m), Picker(102, "Bo Ray", 50m, 12, "Weeding"), Picker(103, "Cy Lo", 100m, locationId: 2, locationName: "South Farm") };
        var reporter = await PerfReporter.Create(Sample.TempFolder(), new EmptyLogger());

        var totals = File.ReadAllLines((await reporter.RunReport("totals", records, "perf.csv"))!);
        // The location is not part of a column key, so picking at two farms shares one
        // Tray-Picking-STR pair while weeding gets its own pair.
        Assert.EndsWith(",Experience,kgs (Tray-Picking-STR),Pay (Tray),kgs (Tray-Weeding-STR),Pay (Tray),Employer", totals[0]);
        // Each worker fills only their own activity's pair and shows 0 under the other: 150 kg and
        // 300 pay for picking, 50 kg and 100 for weeding, and 100 kg and 200 for the second
        // picker.
        Assert.EndsWith(",150,300,0,0,Berry Labour", totals[1]);
        Assert.EndsWith(",0,0,50,100,Berry Labour", totals[2]);
        Assert.EndsWith(",100,200,0,0,Berry Labour", totals[3]);
    }

    [Fact]
    public void History_csvs_keep_cells_under_their_headings_and_allow_a_line_without_outers()
    {
        var packed = PackPunnetPerfReporter.ToCsvHistory([new PackPunnetHistoryDisplay(1, Day.AddHours(9), 101, "Ann Lee", 7, "Berry Labour", "Shed 1", "Tray", "Small", 2.5m, 12m, "punnet", "close")]);
        // ToCsvHistory returns a dictionary whose "rows" entry is a list with the heading list
        // first and the value lists after it.
        var packRows = (List<object>)packed["rows"];
        var packHead = (List<string>)packRows[0];
        var packRow = (List<object>)packRows[1];
        Assert.Equal(packHead.Count, packRow.Count);
        // Cells are looked up by heading name, so this holds only when each row lists its values
        // in heading order.
        Assert.Equal("close", packRow[packHead.IndexOf("Type")]);
        Assert.Equal("Berry Labour", packRow[packHead.IndexOf("Employer")]);

        var picked = PickPerfReporter.ToCsvHistory([new HistoryRecordDisplay(1, Day.AddHours(9), 101, "Ann Lee", 3, "Block 3", 7, "Berry Labour", "Station 1", "Admin", null, 1.5m, 0m, 0m, null, null)]);
        var pickRow = (List<object>)((List<object>)picked["rows"])[1];
        // The pick history is read by position, with index 13 holding the average container weight
        // and 14 the employer.
        Assert.Null(pickRow[13]);                                                        // no average container weight
        Assert.Equal("Berry Labour", pickRow[14]);
    }

    [Fact]
    public async Task Field_kgs_csv_has_packable_and_rubbish_per_field()
    {
        Field F(int n) => new(2024, n, null, null, 1000, null, 1, "Block " + n);
        var days = new[]
        {
            new PickedFieldsDay(Day, [new PickedField(F(1), 120, 15), new PickedField(F(2), 80, 0)]),
            new PickedFieldsDay(Day.AddDays(1), [new PickedField(F(1), 60, 5), new PickedField(F(2), 0, 0)]),
        };
        var reporter = await AgronomyReporter.Create(Sample.TempFolder(), new EmptyLogger());
        var lines = File.ReadAllLines(await reporter.FieldKgs(days, "fields.csv"));

        // Packable is picked minus rubbish, e.g. 120 - 15 = 105. The first header row names each
        // block over two cells, a block with 0 and 0 still gets its cells, and dates print as
        // yyyy-MM-dd.
        Assert.Equal(["Date,Block 1,,Block 2,", ",Packable,Rubbish,Packable,Rubbish", "2024-03-05,105,15,80,0", "2024-03-06,55,5,0,0"], lines);
    }
}
