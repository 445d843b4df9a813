/*
 * Backs a form that records one day's work for a group of workers. Load sets the day, the
 * activities (clock-off ones left out), the locations and the workers, and resets start, finish
 * and lunch to 07:00, 16:00 and half an hour. The four text properties parse what the user types
 * into startTime, finishTime and lunchTime, and each change recomputes work hours; typing work
 * hours instead moves the finish time. Save sends one timesheet command for all loaded workers
 * through the message stream, shows the result for two seconds and reports success on Saved. Each
 * setter ends in raise(), which refreshes all four texts and the save command's enabled state.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Prism.Commands;
using Prism.Mvvm;
using Yummy.Work;
using System.Collections.ObjectModel;
using Yummy.Employees;
using System.Windows.Data;
using Yummy.List;
using System.Reactive.Subjects;
using Yummy.Types;
using System.Linq;
using System.Globalization;
using Yummy.App;

namespace ZensaRix.Work.Hosts
{
    public class FunctionWeekViewModel : BindableBase
    {
        readonly FarmAppSettings appSettings;
        readonly IMessageStream messageStream;

        public List<IDisposable> workItemSubscriptions;

        string startText, finishText, lunchText, workHoursText;
        DateTime? startTime, finishTime;
        /// <summary>
        /// Lunch is held in hours (0.5 is half an hour) and shown as whole minutes.
        /// </summary>
        float? lunchTime;
        double? workHours;
        /// <summary>
        /// Seconds are optional when text is read back, and day, month and hour may have one or two
        /// digits.
        /// </summary>
        static readonly string[] timeFormats = { "d/M/yyyy H:mm:ss", "d/M/yyyy H:mm" };

        string message;
        bool isSaving;

        /// <summary>
        /// Saved fires only after a successful save; Loaded fires at the end of each full Load.
        /// </summary>
        Subject<bool> savedSubject = new Subject<bool>();
        Subject<bool> loadedSubject = new Subject<bool>();

        ObservableCollection<TimesheetActivity> activities;
        ObservableCollection<Location> locations;
        /// <summary>
        /// Workers the saved timesheet covers; null until the full Load, and a null is sent as no
        /// workers.
        /// </summary>
        EmployeeSummary[] employees;
        /// <summary>
        /// Day that the defaults and Cancel are built on; starts as today.
        /// </summary>
        DateTime workDate = DateTime.Today;

        #region Constructors

        public FunctionWeekViewModel()
        { }

        public FunctionWeekViewModel(IMessageStream stream, FarmAppSettings appSettings)
        {
            messageStream = stream;
            this.appSettings = appSettings;

            // Commands are created before anything below calls raise(), which uses
            // SaveWorkCommand.
            CancelCommand = new DelegateCommand(ExecuteCancel);
            SaveWorkCommand = new DelegateCommand(ExecuteSave, CanSave);

            activities = new ObservableCollection<TimesheetActivity>();
            Activities = new ListCollectionView(activities);
            Activities.CurrentChanged += Activities_CurrentChanged;

            locations = new ObservableCollection<Location>();
            Locations = new ListCollectionView(locations);
            // A change of current location runs the same handler as activities, so either choice
            // re-checks CanSave.
            Locations.CurrentChanged += Activities_CurrentChanged;

            workItemSubscriptions = new List<IDisposable>();

            // Cancel sets the defaults for workDate, which is still today here, so the next line
            // sets the same times again.
            ExecuteCancel();
            setDefaults(DateTime.Today);
            raise();
        }
        
        #endregion

        void Activities_CurrentChanged(object sender, EventArgs e)
        {
            raise();
        }

        #region Properties

        public ListCollectionView Activities { get; private set; }
        public ListCollectionView Locations { get; private set; }
        public ListCollectionView Jobs { get; private set; }


        public string StartText { get { return startText; } set { setStartText(value); } }
        public string FinishText { get { return finishText; } set { setFinishText(value); } }
        public string LunchText { get { return lunchText; } set { setLunchText(value); } }
        public string WorkHoursText { get { return workHoursText; } set { setWorkHoursText(value); } }

        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                RaisePropertyChanged("Message");
                RaisePropertyChanged("GotMessage");
            }
        }

        /// <summary>
        /// True for any message, "Saving..." included; the Message setter raises it along with
        /// Message.
        /// </summary>
        public bool GotMessage
        {
            get { return ! string.IsNullOrEmpty(message); }
        }

        public bool IsSaving
        {
            get { return isSaving; }
            set
            {
                isSaving = value;
                RaisePropertyChanged("IsSaving");
            }
        }

        public IObservable<bool> Saved => savedSubject.AsObservable();
        public IObservable<bool> Loaded => loadedSubject.AsObservable();

        #endregion

        #region Commands

        public DelegateCommand SaveWorkCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }

        /// <summary>
        /// Puts the day's default times back and clears the message.
        /// </summary>
        void ExecuteCancel()
        {
            setDefaults(workDate);
            Message = null;
        }

        /// <summary>
        /// Save needs no save in progress, a chosen activity and location, and parsed start, finish
        /// and lunch; work hours are not checked.
        /// </summary>
        bool CanSave()
        {
            if (IsSaving)
                return false;

            if (!(Activities.CurrentItem is TimesheetActivity))
                return false;

            if (!(Locations.CurrentItem is Location))
                return false;

            if (!startTime.HasValue)
                return false;

            if (!finishTime.HasValue)
                return false;
            
            if (!lunchTime.HasValue)
                return false;

            return true;
        }

        async void ExecuteSave()
        {
            // Message and IsSaving are set before the checks below, which repeat those in CanSave.
            Message = "Saving...";
            IsSaving = true;

            if (!(Activities.CurrentItem is TimesheetActivity activity))
                return;

            if (!(Locations.CurrentItem is Location location))
                return;

            if (!startTime.HasValue)
                return;

            if (!finishTime.HasValue)
                return;

            if (!lunchTime.HasValue)
                return;

            raise();

            // One command records the day's work for every worker the form was loaded with.
            var cmd = new Yummy.Work.Timesheet.SubmitTimesheetRecordsCommand(Guid.NewGuid(), activity.Id,
                new DateTimeOffset(startTime.Value), new DateTimeOffset(finishTime.Value), lunchTime.Value,
                (employees ?? Array.Empty<EmployeeSummary>()).Select(e => e.EmployeeId).ToArray(), location.Id);
            var result = await messageStream.SendAsync(cmd);
            // On failure the stream's own message is shown after "Error: ".
            Message = result.Success ? "Saved" : "Error: " + result.Message;
            if (result.Success)
                savedSubject.OnNext(true);
            IsSaving = false;

            // The result stays on screen for two seconds and is then cleared.
            await System.Threading.Tasks.Task.Delay(2000);
            Message = null;
            // raise() re-queries CanSave now that IsSaving is false again.
            raise();
        }

        #endregion

        #region Load Methods

        public void Load(
            DateTime workDate,
            TimesheetActivity[] activities,
            EmployeeSummary[] employees,
            Location[] locs
            )
        {
            // The short Load sets the day, clears the chosen activity and resets times and message
            // before the lists are refilled.
            Load(workDate);

            this.activities.Clear();
            // The current location is cleared before the list is emptied and set to the first new
            // location afterwards.
            Locations.MoveCurrentTo(null);
            locations.Clear();

            // No activity is chosen after a load, so Save stays off until the user picks one.
            foreach (var a in activities.Where(a => !a.IsClockOff))
                this.activities.Add(a);

            foreach (var l in locs)
                locations.Add(l);

            // With no locations there is no current item, and Save stays off.
            Locations.MoveCurrentToFirst();

            this.employees = employees;

            loadedSubject.OnNext(true);
        }

        public void Load(DateTime workDate)
        {
            this.workDate = workDate;
            Activities.MoveCurrentTo(null);
            Locations.MoveCurrentToFirst();

            // setDefaults and then ExecuteCancel set the same times twice; only the cancel clears
            // Message.
            setDefaults(workDate);
            ExecuteCancel();
            raise();
        }

        void setDefaults(DateTime day)
        {
            // Defaults run 07:00 to 16:00 with half an hour for lunch, which gives 8.50 work
            // hours.
            setStartTime(new DateTime(day.Year, day.Month, day.Day, 7, 0, 0));
            setFinishTime(new DateTime(day.Year, day.Month, day.Day, 16, 0, 0));
            setLunchTime(0.5f);
        }

        #endregion

        #region Time Conversions

        /// <summary>
        /// Each time setter stores the value and its text, recomputes work hours, then raises.
        /// </summary>
        void setStartTime(DateTime? time)
        {
            startTime = time;
            // Text is written as dd/MM/yyyy HH:mm:ss and read back day-first with timeFormats, both
            // under the current culture.
            startText = startTime.HasValue ? startTime.Value.ToString("dd/MM/yyyy HH:mm:ss") : "";

            setWorkHours();

            raise();
        }

        void setFinishTime(DateTime? time)
        {
            finishTime = time;
            finishText = finishTime.HasValue ? finishTime.Value.ToString("dd/MM/yyyy HH:mm:ss") : "";

            setWorkHours();

            raise();
        }

        void setLunchTime(float? lunch)
        {
            lunchTime = lunch;
            lunchText = lunchTime.HasValue ? (lunchTime.Value * 60f).ToString("0") : "";

            setWorkHours();

            raise();
        }

        void setStartText(string stime)
        {
            // Text that does not parse, empty included, makes startTime null, which blanks work
            // hours and disables Save.
            if (DateTime.TryParseExact(stime, timeFormats, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime time))
                startTime = time;
            else
                startTime = null;

            // After a failed parse the text becomes null, where the other setters use an empty
            // string.
            startText = startTime?.ToString("dd/MM/yyyy HH:mm:ss");

            setWorkHours();

            raise();
        }

        void setFinishText(string stime)
        {
            if (DateTime.TryParseExact(stime, timeFormats, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime time))
                finishTime = time;
            else
                finishTime = null;

            finishText = finishTime.HasValue ? finishTime.Value.ToString("dd/MM/yyyy HH:mm:ss") : "";

            setWorkHours();

            raise();
        }

        void setLunchText(string stime)
        {
            // Numbers under 5 are read as hours and 5 or more as minutes: "0.75" gives 0.75 h
            // shown as "45", and "30" gives 0.5 h shown as "30".
            if (float.TryParse(stime, out float time))
            {
                if (time < 5)
                    lunchTime = time;
                else
                    lunchTime = time / 60f;
            }
            else
                lunchTime = null;

            lunchText = lunchTime.HasValue ? (lunchTime.Value * 60f).ToString("0") : "";

            setWorkHours();

            raise();
        }

        void setWorkHoursText(string stime)
        {
            // Typed hours are kept and the finish time is moved to fit them; start and lunch stay
            // as they were.
            if (double.TryParse(stime, out double hours))
                workHours = hours;
            else
                workHours = null;

            workHoursText = workHours.HasValue ? workHours.Value.ToString("0.00") : "";

            setFinishTime();

            raise();
        }

        void setWorkHours()
        {
            double? hours = null;

            if (startTime.HasValue && finishTime.HasValue)
                hours = (finishTime.Value - startTime.Value).TotalHours - lunchTime.GetValueOrDefault();

            workHours = hours;
            workHoursText = workHours.HasValue ? workHours.Value.ToString("0.00") : "";
            RaisePropertyChanged("WorkHoursText");
        }

        void setFinishTime()
        {
            DateTime? time = null;

            if (startTime.HasValue && workHours.HasValue)
            {
                // Finish is start plus lunch plus work hours: 07:00 + 0.5 + 8 gives 15:30. This
                // path does not recompute workHours, so the typed value stands.
                time = startTime.Value.AddHours(lunchTime.GetValueOrDefault()).AddHours(workHours.Value);
            }

            finishTime = time;
            finishText = finishTime.HasValue ? finishTime.Value.ToString("dd/MM/yyyy HH:mm:ss") : "";
            RaisePropertyChanged("FinishText");
        }

        #endregion

        /// <summary>
        /// All four texts are raised whichever one changed, then CanSave is re-queried.
        /// </summary>
        void raise()
        {
            RaisePropertyChanged("StartText");
            RaisePropertyChanged("LunchText");
            RaisePropertyChanged("FinishText");
            RaisePropertyChanged("WorkHoursText");
            SaveWorkCommand.RaiseCanExecuteChanged();
        }
    }
}
