/*
 * Backs a form for entering one piecework batch of per-employee quantities, with a shared rate,
 * unit, start, finish, lunch, activity and location. Each row's DataChanged stream drives
 * CheckData. CheckData fills each row's name from the employee list, keeps spare blank rows and
 * re-queries SaveWorkCommand; the setters of the batch fields re-query it as well. CanSave runs
 * validateInput and shows its first failure as ErrorMessage. Saving builds one PieceworkBatch for
 * the chosen date, or in week mode one per selected weekday with quantities split evenly, and
 * pushes each through Saved. UpdateLists swaps the lookup lists in place while keeping the current
 * activity and location.
 */
using Prism.Commands;
using System.Collections.Specialized;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Data;
using Yummy.Work;
using Yummy.App;
using System.Reactive.Linq;
using Yummy.Types;
using System.Collections.ObjectModel;
using Yummy.Employees;
using Yummy.List;

namespace ZensaRix.Work
{
    public class AddBatchVM : BindableBase
    {
        // New record per row.
        public ObservableCollection<PiecemealRecordVM> WorkItems { get; private set; } = new ObservableCollection<PiecemealRecordVM>();

        /// <summary>
        /// Searched by EmployeeId in CheckData; UpdateLists clears and refills this same list
        /// instance rather than replacing it.
        /// </summary>
        private List<EmployeeSummary> employees;

        private readonly FarmAppSettings appSettings;

        /// <summary>
        /// Holds one DataChanged subscription per row of WorkItems; the whole set is rebuilt
        /// whenever the collection changes and is disposed before rows are cleared.
        /// </summary>
        public List<IDisposable> workItemSubscriptions = new List<IDisposable>();

        /// <summary>
        /// Subscriptions to each displayed weekday's SelectionChanged, created when WorkDate is
        /// set; it stays null until a date is first assigned.
        /// </summary>
        private List<IDisposable> daysSubs;

        private Subject<bool> addRequestedSubject = new Subject<bool>();

        /// <summary>
        /// Emits each batch built by ExecuteSave to subscribers of Saved.
        /// </summary>
        private Subject<PieceworkBatch> savedSubject = new Subject<PieceworkBatch>();

        private DateTime? workDate = null;

        private ObservableCollection<TimesheetActivity> activities;

        private ObservableCollection<Location> locations;

        private decimal _rate;

        private string _unit;

        private string _startTime;

        private string _finishTime;

        /// <summary>
        /// Stored in minutes; the LunchTime setter converts small values from hours, and
        /// ExecuteSave divides by 60 to pass hours to the batch.
        /// </summary>
        private decimal _lunchTimeMinutes;

        string? message, errormessage;

        public AddBatchVM()
        {
        }

        /// <summary>
        /// The commands are created before ExecuteCancel and setDefaults run, so the setters'
        /// RaiseCanExecuteChanged calls reach a live command; the CollectionChanged handler is
        /// attached first so the three starting rows get DataChanged subscriptions.
        /// </summary>
        public AddBatchVM(List<EmployeeSummary> employees, IEnumerable<TimesheetActivity> activities, FarmAppSettings appSettings, IEnumerable<Location> locations)
        {
            this.employees = employees;

            this.appSettings = appSettings;

            CancelCommand = new DelegateCommand(ExecuteCancel);

            SaveWorkCommand = new DelegateCommand(ExecuteSave, CanSave);

            SwitchModesCommand = new DelegateCommand(ExecuteSwitchModes);

            // Copies into owned collections so UpdateLists can refill them while the
            // ListCollectionView wrappers exposed to the view stay the same objects.
            this.activities = new ObservableCollection<TimesheetActivity>(activities);

            this.Activities = new ListCollectionView(this.activities);

            this.locations = new ObservableCollection<Location>(locations);

            this.Locations = new ListCollectionView(this.locations);

            WorkItems.CollectionChanged += WorkItems_CollectionChanged;

            ExecuteCancel();

            setDefaults();
        }

        /// <summary>
        /// Rebuilds every subscription rather than tracking the rows added or removed in e, so each
        /// current row, and only those, reports edits to CheckData.
        /// </summary>
        private void WorkItems_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            foreach (var item in workItemSubscriptions)
            {
                item.Dispose();
            }

            workItemSubscriptions.Clear();

            foreach (var item in WorkItems)
            {
                workItemSubscriptions.Add(item.DataChanged.Subscribe(CheckData));
            }
        }

        /// <summary>
        /// Runs on any row edit; the bool payload is ignored.
        /// </summary>
        private void CheckData(bool mock)
        {
            foreach (var item in WorkItems)
            {
                // Rows with EmployeeId 0 (blank rows) also get "Not found" unless an employee with
                // id 0 exists; ExecuteSave leaves out rows with that name.
                var employee = employees.SingleOrDefault(a => a.EmployeeId == item.EmployeeId);

                if (employee != null)
                {
                    item.Name = employee.DisplayName;
                }
                else
                {
                    item.Name = "Not found";
                }
            }

            // Adding a row here fires CollectionChanged, which resubscribes every row.
            ensureEmptyLines();
            SaveWorkCommand.RaiseCanExecuteChanged();
        }

        public DateTime? WorkDate
        {
            get { return this.workDate; }
            set
            {
                this.workDate = value;
                OnPropertyChanged(nameof(WorkDate));
                SaveWorkCommand?.RaiseCanExecuteChanged();

                // A null date leaves Days and its subscriptions as they were.
                if (this.workDate != null)
                {
                    var monday = YummyWeek.GetMondayBack(this.workDate.Value);

                    var days = new List<WeekdayDisplayViewModel>();

                    // Builds the week from its Monday and stops at the first day later than now,
                    // so for the current week only days up to today appear; a date whose Monday is
                    // later than now leaves the list empty.
                    for (int i = 0; i < 7; i++)
                    {
                        var day = monday.AddDays(i);

                        if (day > DateTime.Now)
                        {
                            break;
                        }

                        days.Add(new WeekdayDisplayViewModel(monday.AddDays(i), false));
                    }

                    if (this.daysSubs == null)
                    {
                        this.daysSubs = new();
                    }
                    else
                    {
                        // Old selection subscriptions are disposed before the new days are
                        // subscribed, so an earlier week's days no longer re-query the save
                        // command.
                        foreach (var item in this.daysSubs)
                        {
                            item.Dispose();
                        }
                    }

                    // Any weekday selection toggle re-runs CanSave, which in week mode needs at
                    // least one selected day.
                    this.daysSubs.AddRange(days.Select(a => a.SelectionChanged.Subscribe(x => { this.SaveWorkCommand?.RaiseCanExecuteChanged(); })));

                    Days = new ObservableCollection<WeekdayDisplayViewModel>(days);
                }
            }
        }

        public ListCollectionView Activities { get; private set; }

        public ListCollectionView Locations { get; private set; }

        public decimal Rate
        {
            get
            {
                return this._rate;
            }
            set
            {
                this._rate = value;
                OnPropertyChanged(nameof(Rate));
                OnPropertyChanged(nameof(RateText));
                this.SaveWorkCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Shows whichever of a full-precision form and a two-decimal form is longer: 2.125 gives
        /// "2.125" over "2.13", while 2 gives "2.00" over "2".
        /// </summary>
        public string RateText
        {
            get
            {
                var rateIn = this._rate.ToString("0.#########");
                var rateOut = this._rate.ToString("N2");

                if (rateOut.Length >= rateIn.Length) return rateOut;

                return rateIn;
            }
            set
            {
                // Parses straight into the backing field; unparseable text sets the rate to 0,
                // which validateInput then rejects as a bad rate.
                if (!decimal.TryParse(value, out this._rate))
                {
                    this._rate = 0;
                }

                OnPropertyChanged(nameof(RateText));
                this.SaveWorkCommand?.RaiseCanExecuteChanged();
            }
        }

        public string Unit
        {
            get
            {
                return this._unit;
            }
            set
            {
                this._unit = value;
                OnPropertyChanged(nameof(Unit));
                this.SaveWorkCommand?.RaiseCanExecuteChanged();
            }
        }

        public string StartTime
        {
            get
            {
                return this._startTime;
            }
            set
            {
                this._startTime = value;
                OnPropertyChanged(nameof(StartTime));
                this.SaveWorkCommand?.RaiseCanExecuteChanged();
            }
        }

        public string FinishTime
        {
            get
            {
                return this._finishTime;
            }
            set
            {
                this._finishTime = value;
                OnPropertyChanged(nameof(FinishTime));
                this.SaveWorkCommand?.RaiseCanExecuteChanged();
            }
        }

        public decimal LunchTime
        {
            get
            {
                return this._lunchTimeMinutes;
            }
            set
            {
                // Values up to 1 are read as hours and converted, anything above as minutes: 0.5
                // becomes 30, 1 becomes 60, and 45 stays 45. A negative value stays negative (-1
                // becomes -60), and validateInput rejects it.
                if (value > 1.0M)
                {
                    this._lunchTimeMinutes = value;
                }
                else
                {
                    this._lunchTimeMinutes = value * 60.0M;
                }

                OnPropertyChanged(nameof(LunchTime));
                this.SaveWorkCommand?.RaiseCanExecuteChanged();
            }
        }

        public string? Message
        {
            get { return message; }
            set
            {
                message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public bool HasMessage
        {
            get { return !string.IsNullOrEmpty(message); }
        }

        public string? ErrorMessage
        {
            get { return errormessage; }
            set
            {
                errormessage = value;
                // Also raises HasErrorMessage, whose value depends on this field.
                OnPropertyChanged(nameof(ErrorMessage)); OnPropertyChanged(nameof(HasErrorMessage));
            }
        }

        public bool HasErrorMessage
        {
            get { return !string.IsNullOrEmpty(errormessage); }
        }

        private bool addingForAWeek = false;
        public bool AddingForAWeek
        {
            get
            {
                return this.addingForAWeek;
            }
            set
            {
                this.addingForAWeek = value;
                OnPropertyChanged(nameof(AddingForAWeek));
                this.SaveWorkCommand?.RaiseCanExecuteChanged();
            }
        }

        private ObservableCollection<WeekdayDisplayViewModel> days;
        public ObservableCollection<WeekdayDisplayViewModel> Days
        {
            get
            {
                return days;
            }
            set
            {
                this.days = value; OnPropertyChanged(nameof(Days));
            }
        }

        public IObservable<bool> AddRequested
        {
            get { return this.addRequestedSubject.AsObservable(); }
        }

        public IObservable<PieceworkBatch> Saved
        {
            get { return this.savedSubject.AsObservable(); }
        }

        public DelegateCommand SaveWorkCommand { get; private set; }

        public DelegateCommand CancelCommand { get; private set; }

        public DelegateCommand SwitchModesCommand { get; private set; }

        private void ExecuteCancel()
        {
            clearWorkItems();
            addWorkLines(3);

            setDefaults();
        }

        /// <summary>
        /// Besides answering enablement, this sets ErrorMessage, so the error shown follows every
        /// re-query of the command.
        /// </summary>
        private bool CanSave()
        {
            if (this.isSaving) return false;

            var resp = validateInput();

            ErrorMessage = resp.errorMessage;

            return resp.ok;
        }

        private bool isSaving = false;

        /// <summary>
        /// Save as a batch.
        /// </summary>
        private void ExecuteSave()
        {
            if (!this.WorkDate.HasValue) { return; }
            if (this.isSaving) return;

            // The flag and the re-query disable the command while batches are being built and
            // emitted.
            this.isSaving = true;
            this.SaveWorkCommand?.RaiseCanExecuteChanged();

            Message = "Saving...";

            var activity = Activities.CurrentItem as TimesheetActivity;
            var location = Locations.CurrentItem as Location;

            var desc = activity!.Description + " (per " + this.Unit + ")";

            // Caps the description at 30 characters: longer text keeps its first 27 characters and
            // gains "...", so 35 characters become 27 plus 3.
            if (desc.Length > 30)
            {
                desc = desc.Substring(0, 27) + "...";
            }

            // The date part comes from WorkDate and the time part from the free-text StartTime and
            // FinishTime, so a value such as 06:00 is appended to the formatted date before
            // parsing.
            var date = $"{this.WorkDate.Value.ToString("yyyy-MM-dd")} {this.StartTime}";
            var dateEnd = $"{this.WorkDate.Value.ToString("yyyy-MM-dd")} {this.FinishTime}";
            DateTime dt, dtend;

            if (!DateTime.TryParse(date, out dt)) { return; }
            if (!DateTime.TryParse(dateEnd, out dtend)) { return; }

            var start = new DateTimeOffset(dt);
            var end = new DateTimeOffset(dtend);

            Message = null;

            if (this.addingForAWeek)
            {
                // Quantities are divided by this count so that each row's total is spread over the
                // selected days; for example, 10 units over 4 days records 2.5 per day.
                var dayCount = this.days.Count(a => a.Selected);

                foreach (var day in this.days.Where(a => a.Selected))
                {
                    // Each selected day becomes its own batch with a fresh id and its own records,
                    // with the times of start and end placed on that day's date.
                    var batchId = Guid.NewGuid();

                    var records = new List<CustomPieceworkRecord>();

                    // Only rows with an employee, a positive quantity and a resolved name become
                    // records.
                    foreach (var item in this.WorkItems.Where(a => a.EmployeeId != 0 && a.Quantity > 0 && !string.IsNullOrEmpty(a.Name) && a.Name != "Not found"))
                    {
                        records.Add(new CustomPieceworkRecord(item.Id, batchId, item.TimesheetRecordId, item.EmployeeId, desc, item.Quantity / dayCount, null, null, null, null, null, null, null, null, null));
                    }

                    // Lunch is passed in hours: 30 minutes gives 0.5.
                    var batch = new PieceworkBatch(batchId, desc, day.Day, Unit, Rate, _lunchTimeMinutes / 60.0M, activity.Id, true, day.Day.Date.Add(start.TimeOfDay), day.Day.Date.Add(end.TimeOfDay), this.appSettings.FarmUser.Username, this.appSettings.StationName, DateTimeOffset.Now, records, location?.Id);
                    this.savedSubject.OnNext(batch);
                }
            }
            else
            {
                var batchId = Guid.NewGuid();

                var records = new List<CustomPieceworkRecord>();

                // In this mode the row view models themselves are stamped with the batch id and
                // description before conversion, so the rows keep those values after saving.
                foreach (var item in this.WorkItems.Where(a => a.EmployeeId != 0 && a.Quantity >= 0 && !string.IsNullOrEmpty(a.Name) && a.Name != "Not found"))
                {
                    item.BatchId = batchId;
                    item.Description = desc;
                    records.Add(item.ToPiecemealRecord());
                }

                var batch = new PieceworkBatch(batchId, desc, this.WorkDate.Value, Unit, Rate, _lunchTimeMinutes / 60.0M, activity.Id, true, start, end, this.appSettings.FarmUser.Username, this.appSettings.StationName, DateTimeOffset.Now, records, location?.Id);
                // Subject.OnNext delivers to current subscribers synchronously, before the flag
                // below is cleared.
                this.savedSubject.OnNext(batch);
            }

            this.isSaving = false;
            this.SaveWorkCommand?.RaiseCanExecuteChanged();
        }

        private void ExecuteSwitchModes()
        {
            this.AddingForAWeek = !this.addingForAWeek;
        }

        private void setDefaults()
        {
            this.Rate = 0.00M;
            this.Unit = "";
            this.StartTime = "06:00";
            this.FinishTime = "18:00";
            this.LunchTime = 0.0M;
            this.AddingForAWeek = false;
            // Reassigning the current date re-runs its setter, which rebuilds Days for that week
            // and re-queries the save command.
            this.WorkDate = WorkDate;
        }

        private void addWorkLines(int number)
        {
            for (int i = 0; i < number; i++)
            {
                addWorkLine();
            }
        }

        private void addWorkLine()
        {
            var pr = new PiecemealRecordVM();

            // New rows start with Id -1 and zero quantity; a zero quantity fails validation only
            // once an employee is entered on the row.
            pr.Id = -1;
            pr.Quantity = 0.0M;

            WorkItems.Add(pr);
        }

        private void clearWorkItems()
        {
            // Subscriptions are disposed before Clear so the removed rows stop reporting; Clear
            // then fires CollectionChanged, which resubscribes the now-empty collection.
            foreach (var item in workItemSubscriptions)
            {
                item.Dispose();
            }

            workItemSubscriptions.Clear();

            WorkItems.Clear();
        }

        private void ensureEmptyLines()
        {
            // Adds one row when fewer than two rows are blank: with 3 rows and 2 filled, 2 > 1, so
            // a fourth row is added, leaving two blank.
            if (WorkItems.Where(a => a.EmployeeId != 0).Count() > (WorkItems.Count - 2))
            {
                addWorkLine();
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure wins, so only one message shows at a
        /// time. The date strings are built and parsed the same way ExecuteSave does, so a time
        /// that passes here also parses there.
        /// </summary>
        private (bool ok, string? errorMessage) validateInput()
        {
            if (!WorkDate.HasValue)
            {
                return (false, "Enter date");
            }

            if (Activities.CurrentItem is not TimesheetActivity)
            {
                return (false, "Enter activity");
            }

            if (Locations.CurrentItem is not Location)
            {
                return (false, "Choose location");
            }

            if (string.IsNullOrWhiteSpace(this.Unit))
            {
                return (false, "Enter unit");
            }

            if (string.IsNullOrWhiteSpace(StartTime))
            {
                return (false, "Start");
            }

            if (string.IsNullOrWhiteSpace(FinishTime))
            {
                return (false, "Finish");
            }

            var date = $"{WorkDate.Value.ToString("yyyy-MM-dd")} {StartTime}";
            var dateEnd = $"{WorkDate.Value.ToString("yyyy-MM-dd")} {FinishTime}";

            DateTime dt, dtend; 

            if (!DateTime.TryParse(date, out dt))
            {
                return (false, "Bad start");
            }

            if (!DateTime.TryParse(dateEnd, out dtend))
            {
                return (false, "Bad finish");
            }

            if (this._lunchTimeMinutes < 0M)
            {
                return (false, "bad lunch");
            }

            if (this.Rate <= 0.0M)
            {
                return (false, "bad rate");
            }

            if (WorkItems.Where(a => a.EmployeeId != 0).Count() == 0)
            {
                return (false, "enter data");
            }

            if (WorkItems.Any(a => a.EmployeeId != 0 && a.Quantity == 0))
            {
                return (false, "zero quantity");
            }

            // Compares the count of distinct non-zero ids with the count of rows holding one; a
            // mismatch means an employee is entered twice. The message then reports the key of the
            // first group with more than one row.
            if (WorkItems.Select(a => a.EmployeeId).Where(a => a != 0).Distinct().Count() != WorkItems.Where(a => a.EmployeeId != 0).Count())
            {
                var fg = WorkItems.GroupBy(a => a.EmployeeId).Where(a => a.Count() > 1).FirstOrDefault();

                return (false, $"ID {fg!.Key} appears more than once");
            }

            // Week mode also needs at least one selected day in Days.
            if (this.addingForAWeek)
            {
                if (!this.days.Any(a => a.Selected))
                {
                    return (false, "No days selected");
                }
            }

            return (true, null);
        }

        public void UpdateLists(IEnumerable<EmployeeSummary> employees, IEnumerable<TimesheetActivity> activities, IEnumerable<Location> locations)
        {
            // Refilled in place so CheckData keeps searching the same list.
            this.employees.Clear();
            this.employees.AddRange(employees);

            // The current activity's id is captured before clearing because the item it refers to
            // is removed; the selection is restored only if an item with that id comes back.
            var actId = (Activities.CurrentItem as TimesheetActivity)?.Id;

            this.activities.Clear();

            foreach (var item in activities)
            {
                this.activities.Add(item);
            }

            if (actId != null)
            {
                var tsa = this.activities.FirstOrDefault(a => a.Id == actId);

                if (tsa != null)
                {
                    this.Activities.MoveCurrentTo(tsa);
                }
            }

            // Same capture-and-restore for the location.
            var locId = (Locations.CurrentItem as Location)?.Id;

            this.locations.Clear();

            foreach (var item in locations)
            {
                this.locations.Add(item);
            }

            if (locId != null)
            {
                var selected = this.locations.FirstOrDefault(a => a.Id == locId);

                if (selected != null)
                {
                    this.Locations.MoveCurrentTo(selected);
                }
            }
        }
    }
}
