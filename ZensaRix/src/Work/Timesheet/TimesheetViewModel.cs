/*
 * Shows one day's timesheet records. Setting WorkDate keeps only the date and calls Load. Load
 * fetches all activities and keeps the non-archived ones, sorted by category then order, for
 * editing and for the static list. It also fetches locations, employees and contractors, then the
 * day's records, and loads the three function panels. The panels call back here: a saved batch
 * reloads, a saved auto-lunch is applied to the shown records, a midnight query shows candidate
 * records, and a midnight match is sent and reloads. Row edit, save and delete redraw the row in
 * place.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using GalviVan.UI;
using Yummy.App;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.List;
using Yummy.Types;
using Yummy.Work;
using Yummy.Work.Timesheet;

namespace ZensaRix.Work.Timesheet
{
    /// <summary>
    /// The timesheet page: one day's timesheet records, with the batch entry, auto-lunch and
    /// midnight clock-off functions beside them, and an Excel export of the day.
    /// </summary>
    public class TimesheetViewModel : NavigationViewModelBase
    {
        /// <summary>Active activities, contiguous by category (read by ActivityTemplateSelector).</summary>
        public static IList<TimesheetActivity> StaticActivitiesActive { get; private set; }

        private readonly IMessageStream messageStream;
        private readonly IWorkQuery workQuery;
        private readonly IEmployeeQuery employeeQuery;
        private readonly IContractorQuery contractorQuery;
        private readonly FarmAppSettings appSettings;
        private readonly IAppConfig localUserConfig;
        private readonly ILocationQuery locationQuery;
        /// <summary>
        /// The non-archived list is offered when a row is edited. allActivities, archived included,
        /// lets existing records resolve their activity.
        /// </summary>
        private TimesheetActivity[] activities = Array.Empty<TimesheetActivity>();
        private TimesheetActivity[] allActivities = Array.Empty<TimesheetActivity>();
        private Location[] locations = Array.Empty<Location>();
        private EmployeeSummary[] employees = Array.Empty<EmployeeSummary>();
        private Contractor[] contractors = Array.Empty<Contractor>();
        private DateTime workDate = DateTime.Today;
        private bool isLoading;
        private string message;

        /// <summary>
        /// Builds only the three panels, with no services, subscriptions or commands, so the
        /// command properties stay null.
        /// </summary>
        public TimesheetViewModel()
        {
            Title = "Timesheets";
            FunctionBatch = new FunctionBatchViewModel();
            FunctionLunch = new FunctionLunchViewModel();
            FunctionMidnight = new FunctionMidnightViewModel();
        }

        public TimesheetViewModel(IMessageStream messageStream, IWorkQuery workQuery, IEmployeeQuery employeeQuery,
            IContractorQuery contractorQuery, FarmAppSettings appSettings, IAppConfig localUserConfig, ILocationQuery locationQuery)
        {
            Title = "Timesheets";
            this.messageStream = messageStream;
            this.workQuery = workQuery;
            this.employeeQuery = employeeQuery;
            this.contractorQuery = contractorQuery;
            this.appSettings = appSettings;
            this.localUserConfig = localUserConfig;
            this.locationQuery = locationQuery;
            FunctionBatch = new FunctionBatchViewModel(messageStream, appSettings);
            FunctionLunch = new FunctionLunchViewModel(messageStream, appSettings, localUserConfig);
            FunctionMidnight = new FunctionMidnightViewModel(messageStream, appSettings, localUserConfig);
            // A saved batch reloads the whole day so the new records appear.
            FunctionBatch.Saved.Subscribe(async _ => await Load());
            // ApplyLunch reads the saved settings back rather than using what the panel sent.
            FunctionLunch.Saved.Subscribe(_ => ApplyLunch());
            // The query shows candidates without changing anything; the match sends a command and
            // then reloads.
            FunctionMidnight.RunQuery.Subscribe(ShowMidnightMatches);
            FunctionMidnight.RunMatch.Subscribe(MatchMidnight);
            PreviousDayCommand = new DelegateCommand(() => WorkDate = WorkDate.AddDays(-1));
            NextDayCommand = new DelegateCommand(() => WorkDate = WorkDate.AddDays(1));
            ExportCommand = new DelegateCommand(ExecuteExport);
            EditRecordCommand = new DelegateCommand<TimesheetRecordVM>(ExecuteEditRecord);
            SaveRecordCommand = new DelegateCommand<TimesheetRecordVM>(ExecuteSaveRecord);
            DeleteRecordCommand = new DelegateCommand<TimesheetRecordVM>(ExecuteDeleteRecord);
        }

        public FunctionBatchViewModel FunctionBatch { get; }
        public FunctionLunchViewModel FunctionLunch { get; }
        public FunctionMidnightViewModel FunctionMidnight { get; }
        public ObservableCollection<TimesheetRecordVM> Records { get; } = new();
        /// <summary>The choices for a row being edited.</summary>
        public TimesheetActivity[] Activities => activities;
        public Location[] Locations => locations;

        public DelegateCommand PreviousDayCommand { get; }
        public DelegateCommand NextDayCommand { get; }
        public DelegateCommand ExportCommand { get; }
        public DelegateCommand<TimesheetRecordVM> EditRecordCommand { get; }
        public DelegateCommand<TimesheetRecordVM> SaveRecordCommand { get; }
        public DelegateCommand<TimesheetRecordVM> DeleteRecordCommand { get; }

        public DateTime WorkDate
        {
            get => workDate;
            // Keeping only the date drops any time of day. Every set reloads without awaiting,
            // even when the date is the same.
            set { workDate = value.Date; OnPropertyChanged(nameof(WorkDate)); _ = Load(); }
        }

        public bool IsLoading { get => isLoading; private set { isLoading = value; OnPropertyChanged(nameof(IsLoading)); } }
        public string Message { get => message; private set { message = value; OnPropertyChanged(nameof(Message)); } }

        public override void OnNavigatedTo() => _ = Load();

        private async Task Load()
        {
            IsLoading = true;
            try
            {
                allActivities = (await workQuery.GetActivitiesAsync()).ToArray();
                activities = allActivities.Where(a => !a.Archived)
                    .OrderBy(a => a.Category).ThenBy(a => a.Order).ToArray();
                // The static list is shared by every instance and is replaced on each load.
                StaticActivitiesActive = activities;
                locations = (await locationQuery.GetAllAsync()).ToArray();
                employees = (await employeeQuery.GetAllAsync()).ToArray();
                contractors = (await contractorQuery.GetAllAsync()).ToArray();
                // The arrays are swapped rather than changed in place, so bindings are told
                // explicitly.
                OnPropertyChanged(nameof(Activities));
                OnPropertyChanged(nameof(Locations));
                // The range runs from the work date to the next day, which covers one day.
                ShowRecords(await workQuery.GetTimesheetAsync(workDate, workDate.AddDays(1), null, null, null));
                // The panels are loaded after the records, with the same date and the non-archived
                // activities.
                FunctionBatch.Load(workDate, activities, employees, locations);
                FunctionLunch.Load(workDate);
                FunctionMidnight.Load(workDate);
                Message = null;
            }
            catch (Exception ex)
            {
                // If a fetch throws, the lists fetched before it keep their new values and the
                // error text replaces Message.
                Message = "Loading the timesheets failed: " + ex.Message;
            }
            IsLoading = false;
        }

        private void ShowRecords(IEnumerable<TimesheetRecord> records)
        {
            Records.Clear();
            foreach (var r in records)
            {
                // A record whose employee is not in the list gets a null employee, and then a null
                // contractor as well.
                var employee = employees.FirstOrDefault(e => e.EmployeeId == r.EmployeeId);
                var contractor = employee == null ? null : contractors.FirstOrDefault(c => c.Id == employee.ContractorId);
                // All activities, archived too: a record on an archived activity must still load.
                Records.Add(new TimesheetRecordVM(r, employee, contractor, allActivities, locations));
            }
        }

        /// <summary>Puts the saved auto-lunch on the day's shifts that qualify and sends it.</summary>
        private async void ApplyLunch()
        {
            // The defaults are 7 hours and 0.5 hours when nothing is saved. CookLunch receives the
            // shown records and decides which shifts get lunch. When it returns false, nothing is
            // sent.
            var minHours = localUserConfig.GetDouble(FunctionLunchViewModel.AutoLunchMinimumHours) ?? 7;
            var lunch = localUserConfig.GetDouble(FunctionLunchViewModel.AutoLunchLunchTime) ?? 0.5;
            if (!FunctionLunchViewModel.CookLunch(Records, lunch, minHours, out var e)) return;
            var result = await messageStream.SendAsync(e);
            // The success message counts the record ids carried by the event.
            Message = result.Success ? $"Lunch set on {e.RecordIds.Length} shifts" : "Setting lunch failed: " + result.Message;
        }

        private async void ShowMidnightMatches(int maxHours)
        {
            // This replaces the shown rows with the candidate matches. The next Load shows the
            // day's records again.
            ShowRecords(await workQuery.GetPossibleMidnightClockOffMatchesAsync(workDate, maxHours));
        }

        private async void MatchMidnight(int maxHours)
        {
            var result = await messageStream.SendAsync(new MatchMidnightClockOffsCommand(Guid.NewGuid(), workDate, maxHours));
            // On failure there is no reload, so the rows shown stay as they were.
            if (!result.Success) { Message = "Matching failed: " + result.Message; return; }
            await Load();
        }

        private async void ExecuteExport()
        {
            // The file name carries the date as yyyy-MM-dd. A null result means no file was
            // written.
            var file = await ReportTimesheet.ExportTimesheet(Records, $"Timesheet {workDate:yyyy-MM-dd}", appSettings.OutputFolder);
            if (file == null) { Message = "The export failed"; return; }
            // UseShellExecute opens the file with whatever program the system assigns to its type.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file) { UseShellExecute = true });
        }

        /// <summary>Starts or cancels the edit of a row; the row is put back so its template is chosen again.</summary>
        private void ExecuteEditRecord(TimesheetRecordVM record)
        {
            if (record == null) return;
            // The same command toggles the row: a row already being edited has its changes
            // cancelled.
            if (record.IsEditing) record.CancelEdit();
            else record.IsEditing = true;
            redraw(record);
        }

        private async void ExecuteSaveRecord(TimesheetRecordVM record)
        {
            if (record == null) return;
            // The row checks its own times. When they fail, nothing is sent and the row is not
            // redrawn.
            var (success, evt) = record.Save();
            if (!success) { Message = "error: check your times"; return; }
            // The row is redrawn before sending, so the display changes whether or not the send
            // succeeds.
            redraw(record);
            var result = await messageStream.SendAsync(evt);
            Message = result.Success ? null : "Saving failed: " + result.Message;
        }

        private async void ExecuteDeleteRecord(TimesheetRecordVM record)
        {
            if (record == null) return;
            // The row stays in Records and is only redrawn; the event goes to the message stream.
            var evt = record.Delete();
            redraw(record);
            var result = await messageStream.SendAsync(evt);
            Message = result.Success ? null : "Deleting failed: " + result.Message;
        }

        private void redraw(TimesheetRecordVM record)
        {
            // A row no longer in the list, for example after a reload replaced the rows, is
            // skipped.
            var idx = Records.IndexOf(record);
            if (idx < 0) return;
            // Removing and inserting at the same index raises change events for that row, so its
            // template is chosen again without the order changing.
            Records.RemoveAt(idx);
            Records.Insert(idx, record);
        }
    }
}
