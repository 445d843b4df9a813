/*
 * View model for entering a piecework batch: rows of employee IDs with quantities, plus a shared
 * activity, location, unit, rate, start and finish times and lunch break, saved either for one
 * date or split across chosen days of that date's week. Activity and location lists are wrapped in
 * ListCollectionViews whose CurrentItem is the user's choice. Each row's DataChanged runs
 * CheckData, which resolves names, keeps spare blank rows and re-queries SaveWorkCommand, whose
 * CanSave runs validateInput and shows the first failure in ErrorMessage. Saving builds
 * PieceworkBatch objects and publishes them through Saved; it does not store them itself.
 * UpdateLists swaps the lookup lists while keeping the current selections.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using Yummy.App;
using Yummy.Employees;
using Yummy.List;
using Yummy.Types;
using Yummy.Work;
using ZensaRix.Work;
using ZensaRix.App;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace ZensaRix.Performance
{
    public class AddPieceworkVM : BindableBase
    {

        /// <summary>
        /// Creates an instance with no commands, lists or settings; the null checks on
        /// SaveWorkCommand in the setters let properties be assigned in this state.
        /// </summary>
        public AddPieceworkVM()
        {
        }

        /// <summary>
        /// Held by reference: UpdateLists clears and refills this same list, so the list the caller
        /// passed in changes too.
        /// </summary>
        private List<EmployeeSummary> employees;
        private readonly FarmAppSettings appSettings;
        /// <summary>
        /// Subscriptions to each displayed weekday's SelectionChanged, replaced whenever WorkDate
        /// rebuilds Days.
        /// </summary>
        private List<IDisposable> daysSubs;

        public AddPieceworkVM(List<EmployeeSummary> employees, IEnumerable<TimesheetActivity> activities, FarmAppSettings appSettings, IEnumerable<Location> locations)
        {
            this.employees = employees;
            this.appSettings = appSettings;

            CancelCommand = new DelegateCommand(this.ExecuteCancel);
            // CanSave is only re-evaluated when RaiseCanExecuteChanged is called, which is why
            // every input setter calls it.
            SaveWorkCommand = new DelegateCommand(this.ExecuteSave, this.CanSave);
            SwitchModesCommand = new DelegateCommand(this.ExecuteSwitchModes);

            this.activities = new ObservableCollection<TimesheetActivity>(activities);
            Activities = new ListCollectionView(this.activities);

            this.locations = new ObservableCollection<Location>(locations);
            Locations = new ListCollectionView(this.locations);

            // Hooked before ExecuteCancel so the initial blank rows get DataChanged subscriptions.
            WorkItems.CollectionChanged += WorkItems_CollectionChanged;

            // Clears the rows, adds three blank ones and applies the default field values.
            ExecuteCancel();
            setDefaults();
        }

        public ObservableCollection<PiecemealRecordVM> WorkItems { get; private set; } = new ObservableCollection<PiecemealRecordVM>();
        public List<IDisposable> workItemSubscriptions = new List<IDisposable>();

        /// <summary>
        /// Rebuilds every row subscription on any change instead of tracking added and removed
        /// items, so removed rows stop reporting and each add re-subscribes all rows.
        /// </summary>
        private void WorkItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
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
        /// The flag from DataChanged is ignored. SingleOrDefault throws if two employees share an
        /// EmployeeId. Blank rows with EmployeeId 0 get "Not found" unless an employee has that ID;
        /// ExecuteSave skips rows by that exact text.
        /// </summary>
        private void CheckData(bool mock)
        {
            foreach (var item in WorkItems)
            {
                var employee = employees.SingleOrDefault(a => a.EmployeeId == item.EmployeeId);
                item.Name = employee == null ? "Not found" : employee.DisplayName;
            }

            // May add a row, which fires CollectionChanged and re-subscribes all rows.
            ensureEmptyLines();

            SaveWorkCommand.RaiseCanExecuteChanged();
        }

        private DateTime? workDate;
        private ObservableCollection<TimesheetActivity> activities;
        private ObservableCollection<Location> locations;
        public DateTime? WorkDate
        {
            get
            {
                return workDate;
            }
            set
            {
                workDate = value;
                OnPropertyChanged(nameof(WorkDate));
                if (SaveWorkCommand != null)
                {
                    SaveWorkCommand.RaiseCanExecuteChanged();
                }
                // With no date, Days keeps whatever list it held before.
                if (workDate.HasValue)
                {
                    // make a list of the days
                    var mondayd = YummyWeek.GetMondayBack(workDate.Value);
                    var days = new List<WeekdayDisplayViewModel>();
                    // Lists the week from Monday, stopping at the first day later than the current
                    // time; with a midnight Monday and now being Thursday noon, Monday to Thursday
                    // are kept and Friday ends the loop.
                    for (int i = 0; i < 7; i++)
                    {
                        var d = mondayd.AddDays(i);
                        // Break rather than skip, since every later day is later still.
                        if (d > DateTime.Now) break;
                        days.Add(new WeekdayDisplayViewModel(mondayd.AddDays(i), false));
                    }
                    if (daysSubs == null)
                    {
                        daysSubs = new List<IDisposable>();
                    }
                    else
                    {
                        foreach (var item in daysSubs)
                        {
                            item.Dispose();
                        }
                    }
                    // A day's selection matters to validateInput in week mode, so each change
                    // re-queries the save command.
                    daysSubs.AddRange(days.Select(a => a.SelectionChanged.Subscribe(x =>
                    {
                        SaveWorkCommand.RaiseCanExecuteChanged();
                    })));
                    // A new list of unselected days replaces the old one, so earlier day choices
                    // are lost whenever WorkDate is set.
                    Days = new ObservableCollection<WeekdayDisplayViewModel>(days);
                }
            }
        }

        public ListCollectionView Activities { get; private set; }
        public ListCollectionView Locations { get; private set; }

        private decimal _rate;
        public decimal Rate
        {
            get
            {
                return _rate;
            }
            set
            {
                _rate = value;
                OnPropertyChanged(nameof(Rate));
                OnPropertyChanged(nameof(RateText));
                if (SaveWorkCommand != null)
                {
                    SaveWorkCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Shows whichever of the two formats is longer: 12.5 gives "12.5" and "12.50", so "12.50"
        /// wins; 0.125 gives "0.125" and "0.13", so the full digits win and precision is not
        /// hidden.
        /// </summary>
        public string RateText
        {
            get
            {
                var t1 = _rate.ToString("0.#########");
                var t2 = _rate.ToString("N2");
                if (t2.Length >= t1.Length) return t2;
                return t1;
            }
            set
            {
                // Writes the backing field directly, so no Rate change is raised; unparseable text
                // leaves the rate at 0.
                if (!decimal.TryParse(value, out _rate)) _rate = 0;
                OnPropertyChanged(nameof(RateText));
                if (SaveWorkCommand != null)
                {
                    SaveWorkCommand.RaiseCanExecuteChanged();
                }
            }
        }

        private string _unit;
        public string Unit
        {
            get
            {
                return _unit;
            }
            set
            {
                _unit = value;
                OnPropertyChanged(nameof(Unit));
                if (SaveWorkCommand != null)
                {
                    SaveWorkCommand.RaiseCanExecuteChanged();
                }
            }
        }

        private string _startTime;
        public string StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                _startTime = value;
                OnPropertyChanged(nameof(StartTime));
                if (SaveWorkCommand != null)
                {
                    SaveWorkCommand.RaiseCanExecuteChanged();
                }
            }
        }

        private string _finishTime;
        public string FinishTime
        {
            get
            {
                return _finishTime;
            }
            set
            {
                _finishTime = value;
                OnPropertyChanged(nameof(FinishTime));
                if (SaveWorkCommand != null)
                {
                    SaveWorkCommand.RaiseCanExecuteChanged();
                }
            }
        }

        private decimal _lunchTimeMinutes;
        public decimal LunchTime
        {
            get
            {
                return _lunchTimeMinutes;
            }
            set
            {
                // Only assume this is a number of hours if it's 1 or less
                if (value > 1.0m)
                {
                    _lunchTimeMinutes = value;
                }
                else
                {
                    _lunchTimeMinutes = value * 60;
                }
                OnPropertyChanged(nameof(LunchTime));
                if (SaveWorkCommand != null)
                {
                    SaveWorkCommand.RaiseCanExecuteChanged();

                }
            }
        }

        string message;
        string errormessage;

        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
                OnPropertyChanged(nameof(Message));
            }
        }
        public bool HasMessage
        {
            get
            {
                return !(string.IsNullOrEmpty(message));
            }
        }

        public string ErrorMessage
        {
            get
            {
                return errormessage;
            }
            set
            {
                errormessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
                OnPropertyChanged(nameof(HasErrorMessage));
            }
        }

        public bool HasErrorMessage
        {
            get
            {
                return !(string.IsNullOrEmpty(errormessage));
            }
        }

        private bool addingForAWeek;
        public bool AddingForAWeek
        {
            get
            {
                return addingForAWeek;
            }
            set
            {
                addingForAWeek = value;
                OnPropertyChanged(nameof(AddingForAWeek));
                if (SaveWorkCommand != null)
                {
                    SaveWorkCommand.RaiseCanExecuteChanged();
                }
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
                days = value;
                OnPropertyChanged(nameof(Days));
            }
        }

        /// <summary>
        /// Exposed only through AsObservable, so outside code can subscribe but cannot push values.
        /// </summary>
        private Subject<bool> addRequestedSubject = new Subject<bool>();
        private Subject<PieceworkBatch> savedSubject = new Subject<PieceworkBatch>();
        public IObservable<bool> AddRequested
        {
            get
            {
                return addRequestedSubject.AsObservable();
            }
        }
        public IObservable<PieceworkBatch> Saved
        {
            get
            {
                return savedSubject.AsObservable();
            }
        }
        public DelegateCommand SaveWorkCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }
        public DelegateCommand SwitchModesCommand { get; private set; }

        /// <summary>
        /// Disposes row subscriptions before clearing so the cleared rows stop calling CheckData.
        /// </summary>
        private void ExecuteCancel()
        {
            clearWorkItems();
            addWorkLines(3);
            setDefaults();
        }

        /// <summary>
        /// Runs on every CanExecute query and sets ErrorMessage as a side effect, so the error text
        /// follows the current input; while saving, the text is left unchanged.
        /// </summary>
        private bool CanSave()
        {
            if (isSaving) return false;
            var (result, error) = validateInput();
            ErrorMessage = error;
            return result;
        }

        bool isSaving = false;
        private void ExecuteSave()
        {
            // Returns before isSaving is set when there is no date.
            if (WorkDate == null) return;

            if (isSaving) return;
            isSaving = true;

            SaveWorkCommand.RaiseCanExecuteChanged();
            Message = "Saving...";

            var activity = Activities.CurrentItem as TimesheetActivity;
            var location = Locations.CurrentItem as Location;
            // Kept to 30 characters: a 35-character description becomes its first 27 characters
            // plus "...".
            var description = activity.Description + " (per " + Unit + ")";
            if (description.Length > 30)
            {
                description = description.Substring(0, 27) + "...";
            }

            // StartTime and FinishTime are parsed as times on WorkDate, for example "06:00"
            // becomes six in the morning on that date.
            var startTimeString = WorkDate.Value.ToString("yyyy-MM-dd") + " " + StartTime;
            var finishTimeString = WorkDate.Value.ToString("yyyy-MM-dd") + " " + FinishTime;
            if (!DateTime.TryParse(startTimeString, out DateTime startTime)) return;
            if (!DateTime.TryParse(finishTimeString, out DateTime finishTime)) return;
            // Only the time of day of these offsets is reused in week mode; single mode uses them
            // whole.
            var startOffset = new DateTimeOffset(startTime);
            var finishOffset = new DateTimeOffset(finishTime);

            Message = null;
            if (addingForAWeek)
            {
                // Which days does the user have selected?
                var total = days.Count(a => a.Selected);
                var selectedDays = days.Where(a => a.Selected);
                // Rows need an employee, a positive quantity and a resolved name; blank and
                // unknown IDs are dropped.
                var selectedItems = WorkItems.Where(a => a.EmployeeId != 0 && a.Quantity > 0 && !string.IsNullOrEmpty(a.Name) && a.Name != "Not found");
                foreach (var day in selectedDays)
                {
                    // Each selected day gets its own batch ID, and every row is copied into a new
                    // record for it, keeping the row's Id.
                    Guid bId = Guid.NewGuid();
                    var customRecords = new List<CustomPieceworkRecord>();
                    foreach (var item in selectedItems)
                    {
                        var cr = new CustomPieceworkRecord(item.Id, bId, item.TimesheetRecordId, item.EmployeeId, description, item.Quantity / (decimal)total, 
                            null, null, null, null, null, null, null, null, null);
                        customRecords.Add(cr);
                    }
                    // Lunch goes from minutes to hours here: 30 minutes becomes 0.5. Start and
                    // finish use each day's date with the entered times of day.
                    var batch = new PieceworkBatch(bId, description, day.Day, Unit, Rate, _lunchTimeMinutes / 60m, (activity.Id), true,
                        (DateTimeOffset)day.Day.Date.Add(startOffset.TimeOfDay), (DateTimeOffset)day.Day.Date.Add(finishOffset.TimeOfDay),
                        appSettings.FarmUser.Username, appSettings.StationName, DateTimeOffset.Now, customRecords, location?.Id);

                    // One Saved notification per selected day.
                    savedSubject.OnNext(batch);
                }
            }
            else
            {
                Guid bId = Guid.NewGuid();
                var customRecords = new List<CustomPieceworkRecord>();
                foreach (var item in WorkItems.Where(a => a.EmployeeId != 0 && a.Quantity >= 0 && !string.IsNullOrEmpty(a.Name) && a.Name != "Not found"))
                {
                    // The row itself gets the batch ID and description before conversion so the
                    // record carries them.
                    item.BatchId = bId;
                    item.Description = description;
                    customRecords.Add(item.ToPiecemealRecord());
                }
                // Lunch passed as hours, as in week mode.
                var batch = new PieceworkBatch(bId, description, WorkDate.Value, Unit, Rate, _lunchTimeMinutes / 60m, (activity.Id), true,
                    startOffset, finishOffset, appSettings.FarmUser.Username, appSettings.StationName, DateTimeOffset.Now, customRecords, location?.Id);

                savedSubject.OnNext(batch);
            }
            // Subject.OnNext runs subscribers synchronously, so isSaving stays true while they
            // handle the batches.
            isSaving = false;
            SaveWorkCommand.RaiseCanExecuteChanged();
        }
        private void ExecuteSwitchModes()
        {
            AddingForAWeek = !addingForAWeek;
        }

        /// <summary>
        /// Each setter below re-queries the save command.
        /// </summary>
        private void setDefaults()
        {
            Rate = 0.00m;
            Unit = "";
            StartTime = "06:00";
            FinishTime = "18:00";
            LunchTime = 0;
            AddingForAWeek = false;

            // To update the weekday display
            WorkDate = WorkDate;
        }

        private void addWorkLines(int count)
        {
            for (int i = 0; i < count; i++)
            {
                addWorkLine();
            }
        }

        private void addWorkLine()
        {
            var wi = new PiecemealRecordVM
            {
                Id = -1,
                Quantity = 0,
            };
            // Adding fires WorkItems_CollectionChanged, which subscribes the new row.
            WorkItems.Add(wi);
        }

        private void clearWorkItems()
        {
            foreach (var item in workItemSubscriptions)
            {
                item.Dispose();
            }
            workItemSubscriptions.Clear();
            WorkItems.Clear();
        }

        private void ensureEmptyLines()
        {
            // Adds one row when fewer than two rows are blank: with 3 rows and 2 filled, 2 > 1
            // adds a fourth; with 1 filled, 1 > 1 adds nothing.
            if (WorkItems.Where(a => a.EmployeeId != 0).Count() > (WorkItems.Count - 2))
            {
                addWorkLine();
            }
        }

        /// <summary>
        /// Returns the first failing rule in this order with a short message; a message of null
        /// means valid.
        /// </summary>
        private (bool, string) validateInput()
        {
            if (!WorkDate.HasValue) return (false, "Enter date");
            if (!(Activities.CurrentItem is TimesheetActivity)) return (false, "Enter activity");
            if (!(Locations.CurrentItem is Location)) return (false, "Choose location");
            if (string.IsNullOrWhiteSpace(Unit)) return (false, "Enter unit");
            if (string.IsNullOrWhiteSpace(StartTime)) return (false, "Start");
            if (string.IsNullOrWhiteSpace(FinishTime)) return (false, "Finish");
            var startTimeString = WorkDate.Value.ToString("yyyy-MM-dd") + " " + StartTime;
            var finishTimeString = WorkDate.Value.ToString("yyyy-MM-dd") + " " + FinishTime;

            if (!DateTime.TryParse(startTimeString, out DateTime startTime)) return (false, "Bad start");
            if (!DateTime.TryParse(finishTimeString, out DateTime finishTime)) return (false, "Bad finish");
            if (_lunchTimeMinutes < 0) return (false, "bad lunch");
            if (Rate <= 0) return (false, "bad rate");
            if (WorkItems.Where(a => a.EmployeeId != 0).Count() == 0) return (false, "enter data");
            if (WorkItems.Any(a => a.EmployeeId != 0 && a.Quantity == 0)) return (false, "zero quantity");
            // Compares distinct non-zero IDs with non-zero rows: IDs 5, 7, 5 give 2 against 3,
            // reported as "ID 5 appears more than once".
            if (WorkItems.Select(a => a.EmployeeId).Where(a => a != 0).Distinct().Count() != WorkItems.Where(a => a.EmployeeId != 0).Count())
            {
                var duplicateId = WorkItems.GroupBy(a => a.EmployeeId).Where(a => a.Key != 0 && a.Count() > 1)
                    .FirstOrDefault();
                return (false, $"ID {duplicateId.Key} appears more than once");
            }
            
            // Optional
            if (addingForAWeek)
            {
                if (!days.Any(a => a.Selected)) return (false, "No days selected");
            }

            return (true, null);
        }

        /// <summary>
        /// Names on rows are re-resolved against the new employees only on the next DataChanged,
        /// and the save command is not re-queried here.
        /// </summary>
        public void UpdateLists(IEnumerable<EmployeeSummary> employees, IEnumerable<TimesheetActivity> activities, IEnumerable<Location> locations)
        {
            // Clears the same list the constructor received.
            this.employees.Clear();
            this.employees.AddRange(employees);

            // Clearing the collection loses the view's current item, so the selected ID is
            // captured first and the matching new item made current afterwards.
            var actId = (Activities.CurrentItem as TimesheetActivity)?.Id;
            this.activities.Clear();
            foreach (var item in activities)
            {
                this.activities.Add(item);
            }
            // If the old ID is missing from the new list, no MoveCurrentTo is made.
            if (actId.HasValue)
            {
                var act = this.activities.FirstOrDefault(a => a.Id == actId);
                if (act != null)
                {
                    Activities.MoveCurrentTo(act);
                }
            }

            // Same capture-and-restore for the chosen location, matched by Id.
            var locId = (Locations.CurrentItem as Location)?.Id;
            this.locations.Clear();
            foreach (var item in locations)
            {
                this.locations.Add(item);
            }
            if (locId.HasValue)
            {
                var act = this.locations.FirstOrDefault(a => a.Id == locId);
                if (act != null)
                {
                    Locations.MoveCurrentTo(act);
                }
            }
        }
    }
}
