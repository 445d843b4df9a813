/*
 * Backs a page that adjusts the clock-on, clock-off and lunch times of a work session and of its
 * workers' timesheet records, switches those records between hourly and piece rate, and
 * deactivates the lowest-scoring workers. LoadSession must run first: it stores the session and
 * its records, sets the date that typed times are parsed against, fills the three time inputs and
 * builds the slowpoke list. Each command handler acts on the selected workers, or on every session
 * record when none are selected. It sends a command through the message stream and, on success,
 * applies the accepted result to the local records so the view updates without a reload.
 * SelectWorkers and Clear change the selection and whether the single-worker editor is shown, and
 * a template selector at the end picks an edit or display template for a timesheet row.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Yummy.App;
using Yummy.Employees;
using Yummy.List;
using Yummy.Performance;
using Yummy.Types;
using Yummy.Work;

namespace ZensaRix.Performance.PerfPage;

/// <summary>
/// The session and sessionRecords fields stay null until LoadSession runs, and every command
/// handler reads them, so the commands are only usable once a session has been loaded.
/// </summary>
public class WorkerSnapOffVM : BindableBase, IWorkerAction, ISessionAction
{
    readonly IMessageStream messageStream;
    readonly WorkerSessionEditVM workerVM;
    readonly IAppSettingsQuery settingsQuery;

    /// <summary>
    /// Lowest-scoring workers offered for deactivation; rebuilt whole by reloadSlowpokes and grown
    /// or shrunk one entry at a time by ExecutePokeUpDown.
    /// </summary>
    ObservableCollection<PerfWorkerPay> slowpokes = new ObservableCollection<PerfWorkerPay>();
    /// <summary>
    /// How many lowest-scoring workers reloadSlowpokes takes; starts at four.
    /// </summary>
    int slowpokeCount = 4;

    private ISessionStats session;
    private IEnumerable<PerfWorkerPay> sessionRecords;
    /// <summary>
    /// Workers picked in the view; when it is empty, the handlers fall back to all of
    /// sessionRecords.
    /// </summary>
    private ObservableCollection<PerfWorkerPay> selectedRecords;
    /// <summary>
    /// Date that typed clock times are combined with in parseTime; taken from the session in
    /// LoadSession.
    /// </summary>
    private DateTime workDay;

    /// <summary>
    /// Each parsed value is written by its input's setter through an out parameter, so it tracks
    /// the last text set; the matching Ok flag says whether that parse succeeded, and the value
    /// means nothing while the flag is false.
    /// </summary>
    private DateTime clockOnParsed;
    private string clockOnInput;
    private DateTime clockOffParsed;
    private string clockOffInput;
    private float lunchParsed;
    private string lunchInput;

    private bool hasSession;
    private bool hasOne;

    private string messageSnap;
    private bool canDisable;
    /// <summary>
    /// Counts clicks on disable for a past work date: zero means the next click only warns. It is
    /// reset once a disable runs or finds nothing to deactivate.
    /// </summary>
    private int confirmCount;

    public WorkerSnapOffVM(
        IMessageStream messageStream,
        IActivityQuery activityQuery,
        ILocationQuery locationQuery,
        IWorkQuery workQuery,
        IAppSettingsQuery settingsQuery)
    {
        this.messageStream = messageStream;
        this.settingsQuery = settingsQuery;

        this.Title = "Clock";
        
        this.ConvertToHourlyCommand = new DelegateCommand<string>(this.ExecuteConvertToHourly);
        this.SetSessionTimeCommand = new DelegateCommand(this.ExecuteSetSessionTime);
        this.SetClockOnCommand = new DelegateCommand(this.ExecuteSnapOn);
        this.SetClockOffCommand = new DelegateCommand(this.ExecuteSnapOff);
        this.ConfirmLunchCommand = new DelegateCommand(this.ExecuteConfirmLunch);
        this.DisableSlowpokesCommand = new DelegateCommand(this.ExecuteDisableSlowpokes);
        this.ReactivateCommand = new DelegateCommand(this.ExecuteReactivate);
        this.PokeUpDownCommand = new DelegateCommand<string>(this.ExecutePokeUpDown);

        selectedRecords = new ObservableCollection<PerfWorkerPay>();
        // The single-worker editor is created once here and reloaded by SelectWorkers whenever
        // exactly one worker is selected.
        this.workerVM = new WorkerSessionEditVM(messageStream, activityQuery, locationQuery, workQuery);
        this.HasOne = false;
    }

    public string Title { get; private set; }

    public string ClockOnInput
    {
        get => clockOnInput;
        set
        {
            clockOnInput = value;
            // Parsing happens in the setter, so ClockOnOk and clockOnParsed change together with
            // the text and the handlers never parse again.
            this.ClockOnOk = parseTime(value, out clockOnParsed);
            this.RaisePropertyChanged("ClockOnInput");
            this.RaisePropertyChanged("ClockOnOk");
        }
    }

    public bool ClockOnOk { get; private set; }

    public string ClockOffInput
    {
        get => clockOffInput;
        set
        {
            clockOffInput = value;
            this.ClockOffOk = parseTime(value, out clockOffParsed);
            this.RaisePropertyChanged("ClockOffInput");
            this.RaisePropertyChanged("ClockOffOk");
        }
    }

    public bool ClockOffOk { get; private set; }

    public string LunchInput
    {
        get => lunchInput;
        set
        {
            lunchInput = value;
            // The messages that report a bad lunch ask for minutes.
            this.LunchOk = this.parseLunch(value, out lunchParsed);
            this.RaisePropertyChanged("LunchInput");
            this.RaisePropertyChanged("LunchOk");
        }
    }

    public bool LunchOk { get; private set; }

    public string SessionHoursWorked { get; private set; }

    public bool HasSession
    {
        get => hasSession;
        set
        {
            this.hasSession = value;
            this.RaisePropertyChanged("HasSession");
        }
    }

    public bool HasOne
    {
        get => hasOne;
        set
        {
            this.hasOne = value;
            this.RaisePropertyChanged("HasOne");
            // SingleWorker is raised too so bindings re-read the editor when it is shown or
            // hidden.
            this.RaisePropertyChanged("SingleWorker");
        }
    }

    public WorkerSessionEditVM SingleWorker => workerVM;

    public string MessageSnap
    {
        get => this.messageSnap;
        set
        {
            this.messageSnap = value;
            this.RaisePropertyChanged("MessageSnap");
        }
    }

    public int SlowpokeCount
    {
        get => this.slowpokeCount;
        set
        {
            this.slowpokeCount = value;
            this.RaisePropertyChanged("SlowpokeCount");
        }
    }

    public ObservableCollection<PerfWorkerPay> Slowpokes => this.slowpokes;

    public bool CanDisable
    {
        get => this.canDisable;
        set
        {
            this.canDisable = value;
            this.RaisePropertyChanged("CanDisable");
        }
    }

    public DelegateCommand<string> ConvertToHourlyCommand { get; private set; }
    public DelegateCommand SetSessionTimeCommand { get; private set; }

    public DelegateCommand SetClockOnCommand { get; private set; }

    public DelegateCommand SetClockOffCommand { get; private set; }

    public DelegateCommand ConfirmLunchCommand { get; private set; }

    public DelegateCommand DisableSlowpokesCommand { get; private set; }

    public DelegateCommand ReactivateCommand { get; private set; }

    public DelegateCommand<string> PokeUpDownCommand { get; private set; }

    /// <summary>
    /// arg "1" selects hourly; any other non-null value selects piece rate, since the flag sent is
    /// the negation of hourly.
    /// </summary>
    private async void ExecuteConvertToHourly(string arg)
    {
        if (arg == null)
        {
            this.MessageSnap = "broken argument";
            return;
        }

        var hourly = arg == "1";

        if (!session.SessionId.HasValue)
        {
            this.MessageSnap = "this session is old and / or broken.";
            return;
        }

        // collect the selected worker timesheetRecordIds
        var workers = (selectedRecords == null || selectedRecords.Count <= 0) ? sessionRecords : selectedRecords;

        // Every consolidated id from every time record of these workers is sent, so a worker with
        // several records has all of them flipped; records without a consolidated id are skipped.
        var workerTimeIds = workers
            .SelectMany(a => a.Perf.Times)
            .Where(a => a.TimesheetConsolidatedId.HasValue)
            .Select(a => a.TimesheetConsolidatedId.Value)
            .ToArray();

        if (workerTimeIds.Length == 0)
        {
            this.MessageSnap = "no time records to change";
            return;
        }

        // Local records change only after the stream reports success, so a failed send leaves the
        // view showing the old mode.
        var cmd = new FlipTimesheetPieceworkFlagCommand(Guid.NewGuid(), PieceworkFlag: !hourly, workerTimeIds);
        var result = await this.messageStream.SendAsync(cmd);
        if (result.Success)
        {
            this.MessageSnap = hourly ? "hourly mode" : "piece rate mode";

            foreach (var worker in workers)
            {
                worker.Apply(cmd.Accept());
            }
        }
        else
        {
            this.MessageSnap = "error: " + result.Message;
        }
    }

    /// <summary>
    /// Checks run in this order so the message names the first problem: a valid start, a finish not
    /// before the start, a valid finish, a valid lunch, then a session id.
    /// </summary>
    private async void ExecuteSetSessionTime()
    {
        if (!ClockOnOk)
        {
            MessageSnap = "invalid start time";
            return;
        }

        // Both times share the work day's date, so a finish typed as "3:00" after a start of
        // "7:00" parses to 03:00 and is rejected here; adding a pm suffix gives 15:00 where the
        // culture accepts it.
        if (ClockOffOk && (clockOffParsed < clockOnParsed))
        {
            MessageSnap = "finish time must be after start time. maybe add 'pm'.";
            return;
        }

        if (!ClockOffOk)
        {
            MessageSnap = "invalid finish time";
            return;
        }

        if (!LunchOk)
        {
            MessageSnap = "invalid lunch. use minutes.";
            return;
        }

        if (!session.SessionId.HasValue)
        {
            this.MessageSnap = "this session is old and / or broken.";
            return;
        }

        // All three values go in one command, while the snap handlers send only the value they
        // change.
        var cmd = new SetSessionTimeCommand(Guid.NewGuid(), session.SessionId.Value, clockOnParsed, clockOffParsed, lunchParsed);
        var result = await this.messageStream.SendAsync(cmd);

        if (result.Success)
        {
            MessageSnap = "updated session times";
            session.Apply(cmd.Accept());
        }
        else
        {
            MessageSnap = $"error: {result.Message}";
        }
    }

    private async void ExecuteSnapOn()
    {
        if (!session.SessionId.HasValue)
        {
            this.MessageSnap = "this session is old and / or broken.";
            return;
        }

        if (!ClockOnOk)
        {
            MessageSnap = "invalid start time";
            return;
        }

        // SnapOn -> which timesheet record do I adjust?
        // the  earliest for each worker today? the earliest piecework? longest worked

        List<int> tids = new List<int>();
        var workers = (selectedRecords == null || selectedRecords.Count <= 0) ? sessionRecords : selectedRecords;
        foreach (var worker in workers)
        {
            // For each worker the earliest-started record with positive hours is chosen; when none
            // has hours, the earliest record of any kind. A worker with no records adds no id.
            var maybe = worker.Perf.Times
                .Where(a => a.GetHoursWorked() > 0)
                .OrderBy(a => a.StartedAt)
                .FirstOrDefault()
                ?.TimesheetConsolidatedId;

            if (!maybe.HasValue)
            {
                maybe = worker.Perf.Times
                    .OrderBy(a => a.StartedAt)
                    .FirstOrDefault()
                    ?.TimesheetConsolidatedId;
            }

            if (maybe.HasValue)
            {
                tids.Add(maybe.Value);
            }
        }

        // Only the chosen record of each worker gets the new start, but the accepted result is
        // applied to every worker in the set.
        var cmd = new SnapOnCommand(Guid.NewGuid(), clockOnParsed, tids.ToArray());
        var result = await this.messageStream.SendAsync(cmd);

        if (result.Success)
        {
            MessageSnap = "updated start time";
            foreach (var worker in workers)
            {
                worker.Apply(cmd.Accept());
            }
        }
        else
        {
            MessageSnap = $"error: {result.Message}";
        }


        // also set the session - so the workers get splits to their end times
        var cmd2 = new SetSessionTimeCommand(Guid.NewGuid(), session.SessionId.Value, clockOnParsed);
        // The session start is sent whether or not the record update succeeded; only the start is
        // passed, and a failure is appended to the first message after a ';'.
        var result2 = await this.messageStream.SendAsync(cmd2);
        if (result2.Success)
        {
            this.session.Apply(cmd2.Accept());
        }
        else
        {
            MessageSnap += $";error: {result2.Message}";
        }
    }

    private async void ExecuteSnapOff()
    {
        if (!session.SessionId.HasValue)
        {
            this.MessageSnap = "this session is old and / or broken.";
            return;
        }

        if (ClockOffOk && (clockOffParsed < clockOnParsed))
        {
            MessageSnap = "finish time must be after start time. maybe add 'pm'.";
            return;
        }

        if (!ClockOffOk)
        {
            MessageSnap = "invalid time";
            return;
        }

        // SnapOff -> which timesheet record do I adjust?
        // the latest for each worker today? the piecework then longest worked

        List<int> tids = new List<int>();
        var workers = (selectedRecords == null || selectedRecords.Count <= 0) ? sessionRecords : selectedRecords;
        foreach (var worker in workers)
        {
            // Picks the latest-finishing record with positive hours that started before the new
            // finish. Example: records 7:00-10:00 and 11:00-15:00 with a finish of 10:30 choose
            // the first, since 11:00 is not before 10:30; with 14:00 they choose the second.
            var maybe = worker.Perf.Times
                .Where(a => a.GetHoursWorked() > 0 && a.StartedAt < clockOffParsed)
                .OrderBy(a => a.FinishedAt)
                .LastOrDefault()
                ?.TimesheetConsolidatedId;

            if (!maybe.HasValue)
            {
                // Fallback when no record qualifies: the latest finish of any record, even one
                // that starts after the new finish.
                maybe = worker.Perf.Times
                    .OrderBy(a => a.FinishedAt)
                    .LastOrDefault()
                    ?.TimesheetConsolidatedId;
            }

            if (maybe.HasValue)
            {
                tids.Add(maybe.Value);
            }
        }

        var cmd = new SnapOffCommand(Guid.NewGuid(), clockOffParsed, tids.ToArray());
        var result = await this.messageStream.SendAsync(cmd);

        if (result.Success)
        {
            MessageSnap = "updated finish time";
            foreach (var worker in workers)
            {
                worker.Apply(cmd.Accept());
            }
        }
        else
        {
            MessageSnap = "error: " + result.Message;
        }

        // also set the session - so the workers get splits to their end times
        var cmd2 = new SetSessionTimeCommand(Guid.NewGuid(), session.SessionId.Value, null, clockOffParsed);
        // As in ExecuteSnapOn, the session update runs whatever the record update returned; here
        // null is passed for the start and only the finish is given.
        var result2 = await this.messageStream.SendAsync(cmd2);
        if (result2.Success)
        {
            this.session.Apply(cmd2.Accept());
        }
        else
        {
            MessageSnap += $";error: {result2.Message}";
        }
    }

    private async void ExecuteConfirmLunch()
    {
        if (!session.SessionId.HasValue)
        {
            this.MessageSnap = "this session is old and / or broken.";
            return;
        }

        if (!LunchOk)
        {
            MessageSnap = "invalid lunch. use minutes.";
            return;
        }

        var workers = (selectedRecords == null || selectedRecords.Count <= 0) ? sessionRecords : selectedRecords;

        // which timesheet record do we adjust for each worker
        var tids = new List<int>();
        foreach (var w in workers)
        {
            // for each worker - lets take the worked record longer than the lunch
            var maybe = w.Perf.Times
                .Where(a => a.GetHoursWorked() > (decimal)lunchParsed)
                .OrderByDescending(a => a.GetHoursWorked())
                .FirstOrDefault()
                ?.TimesheetConsolidatedId;

            // Workers whose records are all no longer than the lunch add no id; unlike the snap
            // handlers there is no fallback record.
            if (maybe.HasValue)
            {
                tids.Add(maybe.Value);
            }
        }

        // setup the command
        var cmd = new SetLunchTimeCommand(Guid.NewGuid(), lunchParsed, tids.ToArray());

        // send to the message stream
        var result = await this.messageStream.SendAsync(cmd);

        // view model update?
        if (result.Success)
        {
            MessageSnap = "updated lunch time";
            foreach (var worker in workers)
            {
                worker.Apply(cmd.Accept());
            }
        }
        else
        {
            MessageSnap = $"error: {result.Message}";
        }

        // also set the session - so the workers get splits to their end times
        var cmd2 = new SetSessionTimeCommand(Guid.NewGuid(), session.SessionId.Value, LunchTime: this.lunchParsed);
        // LunchTime is passed by name so only the lunch is sent to the session.
        var result2 = await this.messageStream.SendAsync(cmd2);
        if (result2.Success)
        {
            this.session.Apply(cmd2.Accept());
        }
        else
        {
            MessageSnap += $";error: {result2.Message}";
        }
    }

    private bool CanExecuteConfirmLunch()
    {
        return true;
    }

    private async void ExecuteDisableSlowpokes()
    {
        if (!session.SessionId.HasValue)
        {
            this.MessageSnap = "this session is old and / or broken.";
            return;
        }

        // are you sure?
        if (session.WorkDate.Date < DateTime.Today.Date && confirmCount == 0)
        {
            // A past work date needs two clicks: the first only sets confirmCount to one. A
            // session dated today goes straight through.
            MessageSnap = "This is not today! Click again to confirm";
            confirmCount++;
            return;
        }

        var tasks = new List<Task<ResultMessage>>();
        // All sends are started together, and each slowpoke is updated locally at once, before any
        // send has finished.
        foreach (var slowpoke in slowpokes)
        {
            var cmd = new DeactivateEmployeeCommand(Guid.NewGuid(), slowpoke.Perf.EmployeeId, "slowpoke");
            tasks.Add(messageStream.SendAsync(cmd));
            slowpoke.Apply(cmd.Accept());
        }

        // An empty list still resets confirmCount, so a later disable on a past date asks again.
        if (tasks.Count == 0)
        {
            confirmCount = 0;
            return;
        }

        await Task.WhenAll(tasks);

        // Only the first send's result is reported; after WhenAll that task is already complete,
        // so awaiting it does not wait again.
        var result = await tasks.First();
        if (result.Success)
        {
            MessageSnap = $"deactivated";
        }
        else
        {
            MessageSnap = $"error: {result.Message}";
        }

        confirmCount = 0;
    }

    private async void ExecuteReactivate()
    {
        // let's reactivate any inactive in the session
        var tasks = new List<Task<ResultMessage>>();
        // The inactive records are copied to a list before any Apply, so the set being walked is
        // fixed even if an Apply changes IsActive.
        foreach (var record in sessionRecords.Where(a => !a.IsActive).ToList())
        {
            var cmd = new EmployeeActivatedEvent(Guid.NewGuid(), record.Perf.EmployeeId);
            tasks.Add(messageStream.SendAsync(cmd));
            // The event itself is applied here, rather than the result of Accept as in the other
            // handlers.
            record.Apply(cmd);
        }

        if (tasks.Count == 0)
        {
            return;
        }

        await Task.WhenAll(tasks);

        var result = await tasks.First();
        if (result.Success)
        {
            MessageSnap = $"activated";
        }
        else
        {
            MessageSnap = $"error: {result.Message}";
        }
    }

    private void ExecutePokeUpDown(string arg)
    {
        // Raising is capped at the count of all session records, including those without a score.
        // With scores 90, 70, 50, 30, 10 and a list of 30 and 10, going from 2 to 3 skips the last
        // two of the descending order and inserts 50 first.
        if (arg == "1" && SlowpokeCount < sessionRecords.Count())
        {
            this.SlowpokeCount += 1;

            // After the increase, takes the scored worker at position SlowpokeCount from the lowest
            // score, in reloadSlowpokes' order; going from 4 to 5 takes the fifth lowest. None is
            // added when fewer scored workers exist.
            var newest = this.sessionRecords.Where(a => a.ProductivityScore != null).OrderByDescending(a => a.ProductivityScore).SkipLast(SlowpokeCount - 1).LastOrDefault();

            if (newest != null)
                slowpokes.Insert(0, newest);
        }

        // Never shrinks below one; the first entry is removed, which is where increases insert,
        // only when the list holds more than the new count (fewer scored workers may be listed).
        if (arg == "0" && SlowpokeCount > 1)
        {
            this.SlowpokeCount -= 1;
            if (slowpokes.Count > SlowpokeCount)
                slowpokes.RemoveAt(0);
        }
    }

    /// <summary>
    /// workDay is set before processStats because the inputs it fills are parsed against that date,
    /// and reloadSlowpokes then uses the new records with the current SlowpokeCount. A null session
    /// throws; sessionRecords is stored as given.
    /// </summary>
    public async Task LoadSession(ISessionStats session, IEnumerable<PerfWorkerPay> sessionRecords)
    {
        this.session = session ?? throw new ArgumentNullException(nameof(session));
        this.workDay = session.WorkDate;

        this.sessionRecords = sessionRecords;

        this.selectedRecords.Clear();

        this.processStats(sessionRecords);

        // reload slowpokes
        this.reloadSlowpokes();
        // The message from the previous session is cleared and the page is marked loaded with no
        // single worker shown.
        this.MessageSnap = null;
        this.HasSession = true;
        this.HasOne = false;
    }

    private bool parseTime(string timestr, out DateTime time)
    {
        return DateTime.TryParse($"{workDay:yyyy-MM-dd} {timestr}", out time);
    }

    private bool parseLunch(string lunchstr, out float lunch)
    {
        return YummyLunch.TryParse(lunchstr, out lunch);
    }

    private string toTimeStr(DateTime time)
    {
        // 24-hour form with leading zeros, such as 07:05 or 17:30; processStats feeds this back
        // through the input setters, so it has to stay readable by parseTime.
        return $"{time:HH:mm}";
    }

    /// <summary>
    /// The editor is cleared first and reloaded only for exactly one selection; CanDisable is set
    /// after processStats, which would otherwise overwrite it, so disabling is offered only when
    /// nothing is selected.
    /// </summary>
    public void SelectWorkers(IEnumerable<PerfWorkerPay> selected)
    {
        this.selectedRecords.Clear();
        workerVM.Clear();

        // selected
        foreach (var record in selected)
        {
            this.selectedRecords.Add(record);
        }

        var workers = (selectedRecords.Count == 0) ? sessionRecords : selectedRecords;

        processStats(workers);

        this.HasOne = (selectedRecords.Count == 1);
        if (this.HasOne)
        {
            workerVM.Load(this.session, selectedRecords.Single());
        }

        if (selectedRecords.Count == 0)
        {
            CanDisable = true;
        }
        else
        {
            CanDisable = false;
        }

    }

    /// <summary>
    /// Unselects everything and hides the page but keeps session and sessionRecords, so
    /// processStats still refills the inputs from the loaded session.
    /// </summary>
    public void Clear()
    {
        this.selectedRecords.Clear();
        HasSession = false;
        this.HasOne = false;
        workerVM.Clear();

        processStats(sessionRecords);
    }

    /// <summary>
    /// With no session the inputs are emptied; otherwise they are filled from the session, and each
    /// assignment runs the input setter, so the parsed fields and Ok flags update too.
    /// </summary>
    public void processStats(IEnumerable<PerfWorkerPay> workers)
    {
        if (session == null)
        {
            ClockOnInput = "";
            ClockOffInput = "";
            LunchInput = "";
            SessionHoursWorked = "";
            this.CanDisable = false;
        }
        else
        {
            var date = session.WorkDate;
            ClockOnInput = toTimeStr(session.StartTime.DateTime);
            ClockOffInput = session.FinishTime.HasValue ? toTimeStr(session.FinishTime.Value.DateTime) : "";

            double lunchf = session.GetLunch();
            // GetLunch is multiplied by 60 and rounded to a whole number, so 0.5 shows as "30".
            LunchInput = (lunchf * 60.0).ToString("0");

            // work out hours worked
            SessionHoursWorked = (ClockOnOk && ClockOffOk) ? (this.clockOffParsed - this.clockOnParsed).ToString(@"h\:mm") : "";
            this.CanDisable = true;
        }

        // Raised by hand because SessionHoursWorked has no notifying setter.
        this.RaisePropertyChanged("SessionHoursWorked");
    }

    void reloadSlowpokes()
    {
        this.slowpokes.Clear();

        // Sorting by score descending and taking the last SlowpokeCount keeps the lowest scores,
        // listed from higher to lowest; records without a score are never listed. Scores 90, 70,
        // 50, 30, 10 with a count of 2 give 30 then 10.
        var tailSlow = this.sessionRecords
            .Where(a => a.ProductivityScore != null)
            .OrderByDescending(a => a.ProductivityScore)
            .TakeLast(SlowpokeCount);

        foreach (var worker in tailSlow)
        {
            this.slowpokes.Add(worker);
        }
    }
}


/// <summary>
/// Chooses a timesheet row template by the item's IsEditing flag; FindResource searches the
/// container, its ancestors and the application resources, and throws when the key is not found.
/// </summary>
public class WorkerTimeTemplateSelector : System.Windows.Controls.DataTemplateSelector
{
    public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
    {
        TimesheetRecordVM rev = item as TimesheetRecordVM;
        var fe = container as System.Windows.FrameworkElement;

        if (rev.IsEditing)
        {
            return fe.FindResource("WorkerTimeEditTemplate") as System.Windows.DataTemplate;

        }
        else
        {
            return fe.FindResource("WorkerTimeDisplayTemplate") as System.Windows.DataTemplate;

        }
    }
}
