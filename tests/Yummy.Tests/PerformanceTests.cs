/*
 * Tests the pay and performance side of the program: the award's hourly floor against piece pay,
 * session time edits, the pick-session cruncher, per-session pick stats, cage scan grouping and
 * weighing, worker session edits, pay-basis toggling and cruncher loads that overlap. The Picker
 * helper builds one worker on a fixed day and varies only the kg total, the piece-work flag and
 * whether a clocked time exists, so each floor case changes a single input. Interfaces that view
 * models and the cruncher depend on are replaced by the nested Stub proxy, whose every call
 * returns what a supplied function gives for the method. The last test hands one stub a
 * TaskCompletionSource's task so it controls when that list finishes loading.
 */
using System.Reflection;
using Yummy.List;
using Yummy.Performance;
using Yummy.Picking;
using Yummy.Picking.Crunch;
using Yummy.Types;
using Yummy.Work;
using ZensaRix.Performance.PerfPage;
using ZensaRix.Performance.Track;

namespace Yummy.Tests;

public class PerformanceTests
{
    /// <summary>
    /// A fixed date lets every time below be written as an hour offset from its midnight, so
    /// AddHours(16.5) is exactly 16:30 on that day.
    /// </summary>
    static readonly DateTime Day = new(2024, 3, 5);

    // 08:00 to 16:30 with half an hour lunch: 8 hours worked at 25/h = 200 if paid hourly.
    static PerfWorker Picker(decimal kgs, bool canPieceWork = true, bool clocked = true) =>
        new(7, "Pat", 1, null, "Farm",
            [new PerfWorkerUnit(1, "Tray", [new PayVariantQuantity(PayBy.KgsPicked, "kg", kgs)], 2m, PayBy.KgsPicked)],
            [],
            clocked ? [new WorkerTime(7, 10, Day.AddHours(8), true, Day.AddHours(16.5), true, 0.5m, 1, "STRW", 1, true)] : [],
            25m, null, 100, canPieceWork, true);

    [Fact]
    public void Award_pays_the_hourly_floor_when_piece_pay_is_lower()
    {
        // ApplyMinimumFloor is static and takes only the worker, while CalculatePay needs an award
        // instance; the test checks both give the same amount.
        var award = new HortAward2022();

        // 50 kg at 2 is 100 piece pay, under the floor of 8 hours at 25 = 200, so the tuple's flag
        // is true and its amount is the floor.
        Assert.Equal((true, 200m), HortAward2022.ApplyMinimumFloor(Picker(50m)));
        Assert.Equal(200m, award.CalculatePay(Picker(50m)));
        // 150 kg at 2 is 300, above the 200 floor, so the piece pay comes back with the flag
        // false.
        Assert.Equal((false, 300m), HortAward2022.ApplyMinimumFloor(Picker(150m)));
    }

    [Fact]
    public void Award_floor_edge_cases()
    {
        // a tie takes the floor; no piece work means hourly; no hours means piece pay as is
        Assert.Equal((true, 200m), HortAward2022.ApplyMinimumFloor(Picker(100m)));
        // 500 kg would give 1000 piece pay, but with piece work off the result is the 200 hourly
        // pay with the flag false, so the flag marks only a floor that overrode piece pay.
        Assert.Equal((false, 200m), HortAward2022.ApplyMinimumFloor(Picker(500m, canPieceWork: false)));
        // With no WorkerTime there are no hours and so no floor, and 50 kg at 2 comes through as
        // 100.
        Assert.Equal((false, 100m), HortAward2022.ApplyMinimumFloor(Picker(50m, clocked: false)));
    }

    [Fact]
    public void Session_time_keeps_the_lunch_unless_the_message_sets_it()
    {
        // One timesheet session with id 5, starting at 07:00 and with no finish; both commands
        // below address it by that id.
        var session = new WorkSessionVM([new WorkSession(5, null, Day, "STRW", "Strawberries", 1, "North", 2, "Picking", 1, "Farm", [], 3, Day.AddHours(7), null, true, WorkSourceTable.Timesheet)]);

        // The first command sets only the lunch and the second only the start time; the asserts
        // show the second, carrying no lunch, leaves the earlier 0.5 in place.
        session.Apply(new SetSessionTimeCommand(Guid.NewGuid(), 5, LunchTime: 0.5f).Accept());
        session.Apply(new SetSessionTimeCommand(Guid.NewGuid(), 5, Day.AddHours(8)).Accept());

        Assert.Equal(0.5, session.GetLunch());
        Assert.Equal(8, session.StartTime.Hour);
    }

    [Fact]
    public void Pick_crunch_refuses_a_session_without_hours()
    {
        // A worker built with clocked: false has no hours; null organisation and session with
        // empty lists are enough for the cruncher to reach that check and report failure.
        var pays = new[] { new PerfWorkerPay(Picker(50m, clocked: false), new HortAward2022()) };

        var result = PickSessionCruncher.LoadSession(null, null, pays, [], [], [], [], [], DateTimeOffset.Now);

        Assert.False(result.Success);
    }

    [Fact]
    public void Pick_session_stats_total_a_units_kgs_rubbish_and_trays_and_cost_the_pay()
    {
        // Each tray event carries a kg quantity and one outer container; the rubbish flag is the
        // only other thing that differs between the two events below.
        static PickEventRecord Tray(decimal kgs, bool rubbish) =>
            new(1, Day.AddHours(9), 1, "Tray", null, [new QuantityVariant(PayBy.KgsPicked, kgs), new QuantityVariant(PayBy.OuterContainers, 1)], "S1", 1, null, rubbish, WorkSourceTable.PickRecord);
        // The session holds no units of its own, so the single unit in the stats comes from the
        // picker's tray events.
        var session = new PickSession(5, null, Day, "STRW", "Strawberries", 1, "North", 2, "Picking", 1, "Farm", [], 2, Day.AddHours(8), null, false, WorkSourceTable.PickRecord);
        // The picker's unit quantity of 150 kg at rate 2 is what the pay is costed on, while the
        // two tray events feed the kg, rubbish and outer totals.
        var picker = new PerfPicker(7, "Pat", 1, null, "Farm", [new PerfWorkerUnit(1, "Tray", [new PayVariantQuantity(PayBy.KgsPicked, "kg", 150m)], 2m, PayBy.KgsPicked)],
            [Tray(100m, false), Tray(50m, true)], [new WorkerTime(7, 10, Day.AddHours(8), true, Day.AddHours(16.5), true, 0.5m, 1, "STRW", 1, true)], 25m, 50m, 0, null, true, true);

        var stats = PickSessionPerfStats.Create("ORG", session, [new PerfWorkerPay(picker, new HortAward2022())], [], Day);

        var unit = Assert.Single(stats.Units);
        // Kgs counts both trays, 100 + 50 = 150, with the rubbish tray's 50 also reported on its
        // own, and each event adds one outer for a count of 2.
        Assert.Equal((150m, 50m, 2m), (unit.Kgs, unit.RubbishKgs, unit.OuterCount));
        // 150 kg at 2 is 300, above the 8 hours' floor of 200
        Assert.Equal(300m, stats.Cost);
    }

    [Fact]
    public void Cage_scans_make_one_orbit_per_trip_and_a_field_scan_after_weighing_starts_the_next()
    {
        // Local helpers so each scan is placed by an hour offset on the test day.
        DateTimeOffset At(double h) => new(Day.AddHours(h));
        // A field scan of cage 5 at the given hour; nothing but the time differs between these
        // scans.
        CageScanDisplay Field(double h) =>
            new(1, Guid.NewGuid(), 5, "", 1, "Bin", At(h), "S1", "North", "B1", "field", "Tray", "tray", "STRW", "Strawberries", 10, 20, 15m, null, "bin", At(h), "pat");
        // The weighing of the same cage at 10:00, with 0.5 kg per empty tray and 120 kg gross.
        var weigh = new CageWeighDisplay(2, Guid.NewGuid(), 5, "", 1, "Bin", At(10), "S2", "Shed", "", "weigh", "Tray", "tray", "STRW", "Strawberries", 10, 20, 15m, null, "bin", 0.5m, 120m, At(10), "pat");

        // Scans come in time order: two field scans, the weighing, then a field scan at 13:00.
        var orbits = CageOrbit.FromScans([Field(8), Field(9), weigh, Field(13)], []).ToArray();

        // The first orbit spans the two field scans before the weighing, and the 13:00 scan opens
        // a second orbit.
        Assert.Equal(2, orbits.Length);
        Assert.Equal(At(8), orbits[0].FillTimeStart);
        Assert.Equal(At(9), orbits[0].FillTimeEnd);
        // gross 120 less the 15 kg cage and 10 trays at 0.5
        Assert.Equal(100m, orbits[0].NetWeight);
        // The second orbit has no weighing yet and counts only its one scan.
        Assert.Equal(1, orbits[1].ScanCount);
    }

    [Fact]
    public void Cage_weigh_editor_keeps_net_weight_and_scan_time_in_step_with_its_inputs()
    {
        // This tray definition's empty weight of 0.4 kg is used for the net weight while no stored
        // weighing supplies one.
        var tray = new TrayDefinition(3, 1, 99, "Tray", "tray", 0.4f, false, null, null, null, null, "STRW", "tray", false);
        // Cage type 1 weighs 15 kg empty, the amount taken off the gross below.
        var editor = new CageScanEditVM([new CageType(1, 1, 9, "Bin", 3, 20, 15m, null, "bin", default, "pat")],
            [new Location(1, "North", null, null, null, null, null, false)], [new Division("STRW", "Strawberries", true, false, "")], [tray]);

        // New starts a blank record for the day; the fields set after it feed the derived
        // ScannedAt and NetWeight.
        editor.New(Day);
        editor.CageNumber = 5;
        // Time text and date are set separately and combined into ScannedAt: 10:30 on the day
        // after Day.
        editor.ScannedTime = "10:30";
        editor.ScannedDate = Day.AddDays(1);
        editor.GrossWeight = 120m;
        editor.FillCount = 10;

        Assert.Equal(Day.AddDays(1).AddHours(10.5), editor.ScannedAt.DateTime);
        // gross 120 less the 15 kg cage and 10 trays at 0.4
        Assert.Equal(101m, editor.NetWeight);

        // a stored weighing keeps its own tray weight over the tray definition's
        editor.Load(new CageWeighDisplay(2, Guid.NewGuid(), 5, "", 1, "Bin", new(Day.AddHours(10)), "S2", "North", "", "weigh", "Tray", "tray", "STRW", "Strawberries", 10, 20, 15m, null, "bin", 0.5m, 120m, new(Day.AddHours(10)), "pat"));

        // After Load the weighing's 0.5 kg per tray replaces the definition's 0.4, so net becomes
        // 120 − 15 − 10 × 0.5 = 100.
        Assert.Equal(0.5m, editor.EmptyTrayWeight);
        Assert.Equal(100m, editor.NetWeight);
    }

    /// <summary>
    /// DispatchProxy that implements interface T at runtime and routes every member call to one
    /// answer function, ignoring the arguments; until With sets it, the answer is null.
    /// </summary>
    public class Stub<T> : DispatchProxy
    {
        Func<MethodInfo, object?> answer = _ => null;
        public static T With(Func<MethodInfo, object?> answer)
        {
            // Create returns the proxy typed as T; casting it back through object to Stub<T>
            // reaches the same instance so its answer can be set.
            var stub = Create<T, Stub<T>>();
            ((Stub<T>)(object)stub!).answer = answer;
            return stub;
        }
        /// <summary>
        /// Async interface members need the answer to return a Task of the matching type, which is
        /// why callers wrap their results in Task.FromResult.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) => answer(method!);
    }

    [Fact]
    public void Worker_session_edits_keep_the_workers_other_times_and_list_each_time_once()
    {
        // two 4 hour times in session 5: 8 hours worked
        var pay = new PerfWorkerPay(new PerfWorker(7, "Pat", 1, null, "Farm", [], [],
            [new WorkerTime(7, 10, Day.AddHours(8), true, Day.AddHours(12), true, 0m, 1, "STRW", 1, true),
             new WorkerTime(7, 10, Day.AddHours(13), true, Day.AddHours(17), true, 0m, 2, "STRW", 1, true)],
            25m, null, 100, true, true), new HortAward2022());
        // Stored timesheet rows mirror the worker's two times, keyed by consolidated ids 1 and 2
        // and tied to session 5; the work query stub hands them to the editor.
        var stored = pay.Perf.Times.Select(t => new TimesheetRecord(t.TimesheetConsolidatedId!.Value, 7, 10, new DateTimeOffset(t.StartedAt), new DateTimeOffset(t.FinishedAt), 0f, true, null, null, null, null, false, null, 1, 5)).ToArray();
        // The message stream always answers with success and each query returns a fixed list, so
        // the editor's load and save run with no store behind them.
        var editor = new WorkerSessionEditVM(
            Stub<IMessageStream>.With(_ => Task.FromResult(ResultMessage.EmptySuccess)),
            Stub<IActivityQuery>.With(_ => Task.FromResult<IEnumerable<TimesheetActivity>>([new TimesheetActivity(10, "PICKING", "Picking", 1, "STRW", "", true, false, "", false, "ORG")])),
            Stub<ILocationQuery>.With(_ => Task.FromResult<IEnumerable<Location>>([new Location(1, "North", null, null, null, null, null, false)])),
            Stub<IWorkQuery>.With(_ => Task.FromResult<IEnumerable<TimesheetRecord>>(stored)));
        // Load is async; Wait blocks until activities, locations and stored times are in before
        // any edit is made.
        editor.Load(new WorkSession(5, null, Day, "STRW", "Strawberries", 1, "North", 10, "Picking", 1, "Farm", [], 1, Day.AddHours(8), Day.AddHours(17), false, WorkSourceTable.Timesheet), pay).Wait();

        // The 08:00 to 12:00 time is cut to 11:00 and saved; the 13:00 to 17:00 time must remain,
        // giving 3 + 4 = 7 hours.
        var first = editor.WorkTimes.First(a => a.TimesheetConsolidatedId == 1);
        first.FinishTime = Day.AddHours(11);
        ((System.Windows.Input.ICommand)editor.SaveTimeCommand).Execute(first);

        Assert.Equal(2, pay.Perf.Times.Count());
        Assert.Equal(7, pay.Perf.HoursWorked);

        // After the save and a create command the list must still hold each of the two times once,
        // with no duplicate entry.
        editor.CreateTimeCommand.Execute();

        Assert.Equal(2, editor.WorkTimes.Count);
    }

    [Fact]
    public void Toggling_the_pay_basis_steps_through_the_units_own_variants_and_keeps_the_cost()
    {
        // a packing unit paid by outers (id 1) or inners (id 2), with no kg variant
        var unit = new WorkSessionUnit(1, "Punnet", [new PayVariantQuantity(PayBy.OuterContainers, "tray", 10m), new PayVariantQuantity(PayBy.InnerContainers, "punnet", 80m)], PayBy.InnerContainers, 0.5m);

        // Starting on inners, 80 punnets at 0.5 cost 40; the unit moves to its outer variant of 10
        // trays and the rate becomes 40 / 10 = 4, so the cost stays 40.
        unit.TogglePayBy(2);

        Assert.Equal((PayBy.OuterContainers, (decimal?)4m, 40m), (unit.PayBy, unit.Rate, unit.Cost));
    }

    [Fact]
    public void Pick_crunch_of_a_session_with_hours_but_no_picks_yet_has_no_picker_stats()
    {
        // Neither the session nor the picker has units or pick events, only clocked time.
        var session = new PickSession(5, null, Day, "STRW", "Strawberries", 1, "North", 2, "Picking", 1, "Farm", [], 1, Day.AddHours(8), null, true, WorkSourceTable.PickRecord);
        // clocked on for the morning and again after a break
        var picker = new PerfPicker(7, "Pat", 1, null, "Farm", [], [],
            [new WorkerTime(7, 10, Day.AddHours(8), true, Day.AddHours(10), true, 0m, 1, "STRW", 1, true),
             new WorkerTime(7, 11, Day.AddHours(10.5), true, Day.AddHours(12), false, 0m, 1, "STRW", 1, true)],
            25m, null, 0, null, true, true);
        // SetSession ties the picker to the session view model before the crunch.
        picker.SetSession(new WorkSessionVM([session]));
        // None of the organisation's values is asserted below; it only has to be present for the
        // load.
        var org = new Yummy.Central.Organisation("BF", "BF", null, "Berry Farms", new Yummy.Types.SemVersion(1, 0, 0), new Yummy.Types.SemVersion(1, 0, 0),
            new Yummy.Types.SemVersion(1, 0, 0), "http://127.0.0.1", 7, new Yummy.Central.FeatureSet(true, true, true, true), [], null);

        // With hours but no picks the load must succeed and yield no per-picker stats rather than
        // fail.
        var result = PickSessionCruncher.LoadSession(org, session, [new PerfWorkerPay(picker, new HortAward2022())], [], [], [], [], [], DateTimeOffset.Now);

        Assert.True(result.Success, result.Message);
        Assert.Empty(result.Result.PickerSessionPerfStats);
    }

    [Fact]
    public async Task Pick_crunch_loads_called_while_the_lists_still_load_both_get_the_lists()
    {
        var session = new PickSession(5, null, Day, "STRW", "Strawberries", 1, "North", 2, "Picking", 1, "Farm",
            [new PickSessionStatsUnit(1, "Tray", [new PayVariantQuantity(PayBy.KgsPicked, "kg", 20m)], "Tray", null, PayBy.KgsPicked, 2m, 0m)], 1, Day.AddHours(8), null, true, WorkSourceTable.PickRecord);
        var picker = new PerfPicker(7, "Pat", 1, null, "Farm", [new PerfWorkerUnit(1, "Tray", [new PayVariantQuantity(PayBy.KgsPicked, "kg", 20m)], 2m, PayBy.KgsPicked)],
            [new PickEventRecord(1, Day.AddHours(9), 1, "Tray", null, [new QuantityVariant(PayBy.KgsPicked, 20m)], "S1", 3, null, false, WorkSourceTable.PickRecord)],
            [new WorkerTime(7, 10, Day.AddHours(8), true, Day.AddHours(12), true, 0m, 1, "STRW", 1, true)], 25m, null, 0, null, true, true);
        picker.SetSession(new WorkSessionVM([session]));
        var org = new Yummy.Central.Organisation("BF", "BF", null, "Berry Farms", new Yummy.Types.SemVersion(1, 0, 0), new Yummy.Types.SemVersion(1, 0, 0),
            new Yummy.Types.SemVersion(1, 0, 0), "http://127.0.0.1", 7, new Yummy.Central.FeatureSet(true, true, true, true), [], null);
        var cultivar = new Cultivar(Guid.NewGuid(), 1, "Albion", null, "STRW", null);
        // The grower query's task stays incomplete until SetResult below, so both Load calls begin
        // while that list is still loading.
        var growers = new TaskCompletionSource<List<RunnerGrower>>();
        // Every list the cruncher reads comes from a stub query answering at once, except the
        // held-back grower list.
        var cruncher = new PickSessionCruncher(org,
            Stub<IBasicQuery<Yummy.Agronomy.Block, int>>.With(_ => Task.FromResult<IEnumerable<Yummy.Agronomy.Block>>([new(3, 1, "B3", Day, null, 1, cultivar.CultivarGuid, null, null, null, null)])),
            Stub<ICultivarQuery>.With(_ => Task.FromResult<IEnumerable<Cultivar>>([cultivar])),
            Stub<IRunnerGrowerQuery>.With(_ => growers.Task),
            Stub<Yummy.Employees.IEmployeeQuery>.With(_ => Task.FromResult<IEnumerable<Yummy.Employees.EmployeeSummary>>([new(7, "Pat", "Lee", null, true, 1, null, null)])),
            Stub<Yummy.Contractors.IContractorQuery>.With(_ => Task.FromResult<IEnumerable<Yummy.Contractors.Contractor>>([])));
        PerfWorkerPay[] pays = [new(picker, new HortAward2022())];

        // Both loads start before the growers arrive; once the one pending list completes, each
        // must report success.
        var first = cruncher.Load(session, pays);
        var second = cruncher.Load(session, pays);
        growers.SetResult([]);

        Assert.True((await first).Success);
        Assert.True((await second).Success);
    }
}
