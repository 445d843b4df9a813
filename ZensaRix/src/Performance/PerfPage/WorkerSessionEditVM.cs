/*
 * Edits one worker's timesheet records within a single work session and keeps the worker's pay
 * data in step with what the server accepts. Load stores the session and worker, fetches the
 * activity and location lists once, and turns the worker's times into record view models in
 * WorkTimes. Each command sends a command or event through the message stream and, only when the
 * result reports success, applies the same change to the worker's times, to the two collections
 * and to the bound properties. Most commands read session and worker, so they need a completed
 * Load beforehand; processStats refreshes the derived properties after each change.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.List;
using Yummy.Performance;
using Yummy.Types;
using Yummy.Work;
using Yummy.Work.Timesheet;


namespace ZensaRix.Performance.PerfPage
{
    public class WorkerSessionEditVM : BindableBase
    {
        /// <summary>
        /// Records attached to the current session; filled by Load and by ExecuteCreateTime, and
        /// gains records moved over by ExecuteLinkTime.
        /// </summary>
        public ObservableCollection<TimesheetRecordVM> WorkTimes { get; } = new ObservableCollection<TimesheetRecordVM>();
        /// <summary>
        /// The worker's other records for the same day, excluding any already in WorkTimes; filled
        /// only by ExecuteLoadAllTimesForTheDay.
        /// </summary>
        public ObservableCollection<TimesheetRecordVM> OtherTimes { get; } = new ObservableCollection<TimesheetRecordVM>();

        /// <summary>
        /// Taken only in Load, around swapping the worker and refilling WorkTimes.
        /// </summary>
        object loadLock = new object();
        private readonly IMessageStream messageStream;
        private readonly IActivityQuery activityQuery;
        private readonly ILocationQuery locationQuery;
        private readonly IWorkQuery workQuery;

        /// <summary>
        /// Set by Load and cleared by Clear; most commands dereference it, so they need a loaded
        /// session.
        /// </summary>
        private ISessionStats session;
        private DateTime workDay;
        private PerfWorkerPay worker;
        /// <summary>
        /// Cached lookup lists, fetched on the first Load and kept across Clear.
        /// </summary>
        private IEnumerable<TimesheetActivity> activities;
        private IEnumerable<Location> locations;

        private string message;

        public WorkerSessionEditVM(IMessageStream messageStream, IActivityQuery activityQuery, ILocationQuery locationQuery, IWorkQuery workQuery)
        {
            this.messageStream = messageStream;
            this.activityQuery = activityQuery;
            this.locationQuery = locationQuery;
            this.workQuery = workQuery;
            CreateTimeCommand = new DelegateCommand(ExecuteCreateTime);
            EditTimeCommand = new DelegateCommand<TimesheetRecordVM>((record) => ExecuteEditTime(record));
            SaveTimeCommand = new DelegateCommand<TimesheetRecordVM>((record) => ExecuteSaveTime(record));
            LoadAllTimesForTheDayCommand = new DelegateCommand(ExecuteLoadAllTimesForTheDay);
            FlipPieceworkCommand = new DelegateCommand<TimesheetRecordVM>((record) => ExecuteFlipPiecework(record));
            SetClockToSessionCommand = new DelegateCommand<TimesheetRecordVM>((record) => ExecuteSetClockToSession(record));
            LinkTimeCommand = new DelegateCommand<TimesheetRecordVM>((record) => ExecuteLinkTime(record));
            DeleteTimeCommand = new DelegateCommand<TimesheetRecordVM>((record) => ExecuteDeleteTime(record));
            DeactivateCommand = new DelegateCommand(ExecuteDeactivate);
            ReactivateCommand = new DelegateCommand(ExecuteReactivate);
        }

        /// <summary>
        /// Falls back to -1 while no worker is loaded.
        /// </summary>
        public int EmployeeId => worker?.Perf.EmployeeId ?? -1;
        public string EmployeeName => worker?.Perf.EmployeeName;
        /// <summary>
        /// Hours are shown as h:mm, so 7.5 hours displays as "7:30".
        /// </summary>
        public string HoursWorked => toTimeStr(worker?.Perf.HoursWorked ?? 0);
        public bool NoTime => !WorkTimes.Any();
        public bool OtherTimesLoaded { get; private set; }
        /// <summary>
        /// True only after the day's times were loaded and none were found, so "not loaded yet" and
        /// "nothing else today" stay distinct.
        /// </summary>
        public bool NoOtherTimes => !OtherTimes.Any() && OtherTimesLoaded;
        public bool HasOtherTimes => OtherTimes.Any();
        public bool IsActive => worker != null && worker.IsActive;
        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                RaisePropertyChanged(nameof(Message));
            }
        }

        public DelegateCommand CreateTimeCommand { get; private set; }
        public DelegateCommand<TimesheetRecordVM> EditTimeCommand { get; private set; }
        public DelegateCommand<TimesheetRecordVM> SaveTimeCommand { get; private set; }
        public DelegateCommand LoadAllTimesForTheDayCommand { get; private set; }
        public DelegateCommand<TimesheetRecordVM> FlipPieceworkCommand { get; private set; }
        public DelegateCommand<TimesheetRecordVM> SetClockToSessionCommand { get; private set; }
        public DelegateCommand<TimesheetRecordVM> LinkTimeCommand { get; private set; }
        public DelegateCommand<TimesheetRecordVM> DeleteTimeCommand { get; private set; }
        public DelegateCommand DeactivateCommand { get; private set; }
        public DelegateCommand ReactivateCommand { get; private set; }

        /// <summary>
        /// Creates one piecework record spanning the session's start, finish and lunch for this
        /// worker, then rebuilds WorkTimes from the server instead of adding a local copy. A
        /// session without an id or without a finish time is rejected before anything is sent.
        /// </summary>
        private async void ExecuteCreateTime()
        {
            if (!session.SessionId.HasValue)
            {
                Message = "old broken session";
                return;
            }
            if (!session.FinishTime.HasValue)
            {
                Message = "set a finish time!";
                return;
            }
            var cmd = new CreateWorkerTimesCommand(
                        commandId: Guid.NewGuid(),
                        sessionId: session.SessionId.Value,
                        activityId: session.ActivityId,
                        locationId: session.LocationId,
                        startedAt: session.StartTime.DateTime,
                        finishedAt: session.FinishTime.Value.DateTime,
                        lunchTime: session.GetLunch(),
                        isPiecework: true,
                        employeeIds: new[] { worker.Perf.EmployeeId });
            Message = "creating time record...";
            var result = await messageStream.SendAsync(cmd);
            if (result.Success)
            {
                // The query window runs from midnight of the work date to midnight of the next
                // day, both stamped with the machine's current UTC offset.
                var offset = DateTimeOffset.Now.Offset;
                var ts = await workQuery.GetTimesheetAsync(
                    startTime: new DateTimeOffset(session.WorkDate, offset),
                    endTime: new DateTimeOffset(session.WorkDate.AddDays(1), offset),
                    employeeId: worker.Perf.EmployeeId,
                    activityId: null, station: null);
                // The day's timesheet holds every record of this worker; only those tied to this
                // session replace the worker's times and WorkTimes.
                var records = ts.Where(a => a.SessionId == session.SessionId);
                var itimes = records.Select(a => ToWorkerTime(a));
                worker.SetTimes(itimes);
                WorkTimes.Clear();
                foreach (var item in ToVMs(records))
                    WorkTimes.Add(item);
                Message = "";
                processStats();
            }
            else
                Message = "error:" + result.Message;
            
        }
        /// <summary>
        /// Toggles editing: an editing record has its edit cancelled, otherwise it enters edit
        /// mode. A null record is ignored.
        /// </summary>
        private void ExecuteEditTime(TimesheetRecordVM record)
        {
            if (record == null)
                return;
            if (record.IsEditing)
                record.CancelEdit();
            else
                record.IsEditing = !record.IsEditing;

            // Removing and reinserting at the same index raises remove and add notifications, so a
            // bound list re-renders that row with its new edit state.
            if (WorkTimes.Contains(record))
            {
                var idx = WorkTimes.IndexOf(record);
                WorkTimes.RemoveAt(idx);
                WorkTimes.Insert(idx, record);
            }
        }
        /// <summary>
        /// record.Save returns a success flag and the event to send; a failed check is reported
        /// without contacting the server.
        /// </summary>
        private async void ExecuteSaveTime(TimesheetRecordVM record)
        {
            if (!session.SessionId.HasValue)
            {
                Message = "old broken session";
                return;
            }
            Message = "saving...";
            var (success, evt) = record.Save();
            if (!success)
            {
                Message = "error: check your times";
                return;
            }
            var result = await messageStream.SendAsync(evt);
            if (result.Success)
            {
                var itime = ToWorkerTime(record.Record);
                // Swaps in the saved time wherever the consolidated id matches; if no worker time
                // has that id, the list is left with its old entries.
                worker.SetTimes(worker.Perf.Times.Select(a => a.TimesheetConsolidatedId == itime.TimesheetConsolidatedId ? itime : a).ToList());
                Message = "";
                if (WorkTimes.Contains(record))
                {
                    var idx = WorkTimes.IndexOf(record);
                    WorkTimes.RemoveAt(idx);
                    WorkTimes.Insert(idx, record);
                }
                return;
            }
            else
                Message = result.Message;
        }
        /// <summary>
        /// Copies the session's clock onto the record locally without sending anything; the finish
        /// time is kept when the session has none, and the change only persists once the user
        /// saves.
        /// </summary>
        private void ExecuteSetClockToSession(TimesheetRecordVM record)
        {
            record.StartTime = session.StartTime.DateTime;
            if (session.FinishTime.HasValue)
                record.FinishTime = session.FinishTime.Value.DateTime;
            record.LunchTime = (float)session.GetLunch();
            Message = "click save to confirm";
        }
        /// <summary>
        /// Fetches the worker's whole day and adds to OtherTimes each record whose consolidated id
        /// is not already in WorkTimes.
        /// </summary>
        private async void ExecuteLoadAllTimesForTheDay()
            {
            Message = "loading...";
            var offset = DateTimeOffset.Now.Offset;
			var timesheet = await workQuery.GetTimesheetAsync(
                startTime: new DateTimeOffset(session.WorkDate, offset),
                endTime: new DateTimeOffset(session.WorkDate.AddDays(1), offset),
                employeeId: worker.Perf.EmployeeId,
                activityId: null, station: null);
            foreach (var item in ToVMs(timesheet))
                if (!WorkTimes.Any(a => a.TimesheetConsolidatedId == item.TimesheetConsolidatedId))
                    OtherTimes.Add(item);
            Message = "";
            // Setting the flag before processStats lets NoOtherTimes report an empty result.
            OtherTimesLoaded = true;
            processStats();
        }
        /// <summary>
        /// Sends the opposite of the record's current piecework flag for this one record.
        /// </summary>
        private async void ExecuteFlipPiecework(TimesheetRecordVM record)
        {
            if (!session.SessionId.HasValue)
            {
                Message = "old broken session";
                return;
            }
            Message = "switching...";
            var cmd = new FlipTimesheetPieceworkFlagCommand(Guid.NewGuid(), !record.IsPiecework, new[] { record.TimesheetConsolidatedId });
            var result = await messageStream.SendAsync(cmd);
            if (result.Success)
            {
                // The accepted event is applied to both the record and the worker so the view and
                // the pay totals agree.
                var evt = cmd.Accept();
                record.Apply(evt);
                worker.Apply(evt);
                Message = "";
                // Reuses the edit toggle, which also reinserts the row so the changed flag is
                // redrawn.
                ExecuteEditTime(record);
            }
            else
                Message = result.Message;
            
        }
        /// <summary>
        /// Attaches the record to this session, taking the session's activity and location.
        /// </summary>
        private async void ExecuteLinkTime(TimesheetRecordVM record)
        {
            if (!session.SessionId.HasValue)
            {
                Message = "old broken session";
                return;
            }
            Message = "linking...";
            var cmd = new LinkTimeToSessionCommand(Guid.NewGuid(), record.TimesheetConsolidatedId, session.SessionId.Value, session.ActivityId, session.LocationId);
            var result = await messageStream.SendAsync(cmd);
            if (result.Success)
            {
                var evt = cmd.Accept();
                record.Apply(evt);
                // The linked time is appended to the worker's times, and a record that came from
                // OtherTimes moves into WorkTimes.
                var lst = new List<WorkerTime>(worker.Perf.Times);
                lst.Add(ToWorkerTime(record.Record));
                worker.SetTimes(lst);
                if (OtherTimes.Contains(record))
                {
                    OtherTimes.Remove(record);
                    WorkTimes.Add(record);
                }
                Message = "";
                processStats();
            }
            else
                Message = result.Message;
        }
        /// <summary>
        /// record.Delete produces the event to send; unlike the other record commands there is no
        /// session check here.
        /// </summary>
        private async void ExecuteDeleteTime(TimesheetRecordVM record)
        {
            Message = "deleting...";
            var evt = record.Delete();
            var result = await messageStream.SendAsync(evt);
            if (!result.Success)
            {
                Message = "error: " + result.Message;
                return;
            }
            // The record is removed from whichever collection holds it, then every worker time
            // with the deleted id is dropped from the pay data.
            if (WorkTimes.Contains(record))
            {
                var idx = WorkTimes.IndexOf(record);
                WorkTimes.RemoveAt(idx);
            }
            else if (OtherTimes.Contains(record))
            {
                var idx = OtherTimes.IndexOf(record);
                OtherTimes.RemoveAt(idx);
            }
            var lst = new List<WorkerTime>(worker.Perf.Times);
            lst.RemoveAll(a => a.TimesheetConsolidatedId == evt.TimesheetRecordId);
            worker.SetTimes(lst);
            Message = "";
            processStats();
        }
        /// <summary>
        /// Deactivates the loaded worker with a fixed reason string and, on success, applies the
        /// accepted event so IsActive flips.
        /// </summary>
        private async void ExecuteDeactivate()
        {
            if (worker == null)
            {
                Message = "select a worker";
                return;
            }
            var cmd = new DeactivateEmployeeCommand(Guid.NewGuid(), worker.Perf.EmployeeId, "slowpoke");
            var result = await messageStream.SendAsync(cmd);
            if(result.Success)
            {
                Message = "deactivated";
                worker.Apply(cmd.Accept());
                RaisePropertyChanged(nameof(IsActive));
            }
            else
                Message = "error: " + result.Message;
        }
        private async void ExecuteReactivate()
        {
            if (worker == null)
            {
                Message = "select a worker";
                return;
            }
            // Sends the activation event itself rather than a command, and applies that same event
            // to the worker on success.
            var cmd = new EmployeeActivatedEvent(Guid.NewGuid(), worker.Perf.EmployeeId);
            var result = await messageStream.SendAsync(cmd);
            if (result.Success)
            {
                Message = "activated";
                worker.Apply(cmd);
                RaisePropertyChanged(nameof(IsActive));
            }
            else
                Message = "error: " + result.Message;
        }

        /// <summary>
        /// A null session throws before any state changes; worker is not checked and is
        /// dereferenced below.
        /// </summary>
        public async Task Load(ISessionStats session, PerfWorkerPay worker)
        {
            Message = "";
            this.session = session ?? throw new ArgumentNullException(nameof(session));
            // The lookup lists are awaited before entering the lock, since an await cannot appear
            // inside a lock block.
            await LoadLists();
            lock (loadLock)
            {
                this.worker = worker;
                // Each worker time becomes a record stamped with this session's id; the `!.Value`
                // throws if a time has no consolidated id.
                var records = worker.Perf.Times.Select(
                    t => new TimesheetRecord(
                        t.TimesheetConsolidatedId!.Value,
                        t.EmployeeId,
                        t.ActivityId,
                        t.StartedAt,
                        t.FinishedAt,
                        (float)t.LunchTime, t.IsPiecework, null, null, null, null,
                        false, null, t.LocationId, session.SessionId));
                var vms = ToVMs(records);
                WorkTimes.Clear();
                // OtherTimes is emptied because its records belonged to the previous worker or
                // session.
                OtherTimes.Clear();
                foreach (var item in vms)
                    WorkTimes.Add(item);
                processStats();
            }
        }
        /// <summary>
        /// Only activities is tested, so both lists are fetched together on the first call and
        /// never again.
        /// </summary>
        private async ValueTask LoadLists()
        {
            if (activities != null)
                return;
            activities = await activityQuery.GetAllAsync();
            locations = await locationQuery.GetAllAsync();
        }
        private IEnumerable<TimesheetRecordVM> ToVMs(IEnumerable<TimesheetRecord> records)
        {
            // A single summary built from the loaded worker lets FromRecords resolve every record
            // to this worker, with the employee always marked active and an empty last name.
            var emp = new EmployeeSummary(employeeId: worker.Perf.EmployeeId,
                                          firstName: worker.Perf.EmployeeName,
                                          lastName: "",
                                          knownAs: "",
                                          isActive: true,
                                          contractorId: worker.Perf.ContractorId,
                                          recruiterId: null,
                                          workerId: null);
            // An empty contractor carrying the worker's contractor id and employer name stands in
            // for the full contractor lookup.
            var cont = Contractor.CreateEmpty(worker.Perf.ContractorId, worker.Perf.EmployerName);
            return TimesheetRecordVM.FromRecords(
                        records,
                        new[] { emp },
                        new[] { cont },
                        activities,
                        locations);
        }
        /// <summary>
        /// Prefixes workDay's date in yyyy-MM-dd form to a time text such as "07:45" and parses the
        /// result with the current culture.
        /// </summary>
        private bool parseTime(string timestr, out DateTime time)
            => DateTime.TryParse($"{workDay:yyyy-MM-dd} {timestr}", out time);
        private string toTimeStr(DateTime time) => $"{time:HH:mm}";
        /// <summary>
        /// The h specifier holds only the hours component, so 25 hours formats as "1:00".
        /// </summary>
        private string toTimeStr(double hours) => TimeSpan.FromHours(hours).ToString(@"h\:mm");
        /// <summary>
        /// Drops the session and worker and resets both collections and the loaded flag; the cached
        /// lookup lists stay.
        /// </summary>
        public void Clear()
        {
            session = null;
            worker = null;
            WorkTimes.Clear();
            OtherTimes.Clear();
            OtherTimesLoaded = false;
            processStats();
        }
        /// <summary>
        /// Raises change notifications for every derived property at once, since they all depend on
        /// worker and the two collections.
        /// </summary>
        public void processStats()
        {
            RaisePropertyChanged(nameof(EmployeeId));
            RaisePropertyChanged(nameof(EmployeeName));
            RaisePropertyChanged(nameof(HoursWorked));
            RaisePropertyChanged(nameof(NoTime));
            RaisePropertyChanged(nameof(NoOtherTimes));
            RaisePropertyChanged(nameof(HasOtherTimes));
            RaisePropertyChanged(nameof(OtherTimesLoaded));
            RaisePropertyChanged(nameof(IsActive));
        }
        /// <summary>
        /// A missing start falls back to the finish and vice versa, giving a zero-length time; a
        /// record with neither throws. The division code comes from the session, so a session must
        /// be loaded.
        /// </summary>
        private WorkerTime ToWorkerTime(TimesheetRecord t) =>
            new WorkerTime(employeeId: t.EmployeeId,
                activityId: t.ActivityId,
                t.StartedAt?.DateTime ?? t.FinishedAt!.Value.DateTime,
                false,
                t.FinishedAt?.DateTime ?? t.StartedAt!.Value.DateTime,
                false,
                lunchTime: (decimal)t.LunchTime,
                timesheetConsolidatedId: t.TimesheetConsolidatedId,
                divisionCode: session.DivisionCode,
                locationId: t.LocationId,
                isPiecework: t.IsPiecework);
    }
}
