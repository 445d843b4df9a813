/*
 * Wraps one piecework batch and its records for a WPF view, with totals, pay statistics and
 * commands for editing, approving, deleting and setting lunch. It persists nothing itself:
 * commands push requests through Rx subjects keyed by the batch id, and whoever subscribes carries
 * them out. The full constructor copies the batch's fields and wraps each record in a
 * PiecemealRecordVM. Each change to the record collection resubscribes this object to every
 * record's events. EditCommand stores a snapshot of the batch, and SaveChangesCommand and
 * CancelCommand both read that snapshot, so they depend on an edit having been started first.
 * Lunch is held here in minutes, while PieceworkBatch carries it divided by 60.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Yummy.Central;
using Yummy.List;
using Yummy.Types;
using Yummy.Work;

namespace ZensaRix.Work
{
    public class PieceworkBatchVM : BindableBase
    {
        private Guid batchId;
        private TimesheetActivity activity;
        private Location location;
        private DateTimeOffset createdAt;
        private DateTimeOffset startedAt;
        private DateTimeOffset finishedAt;
        private DateTime workDate;
        private string creator;
        private string stationName;
        private string description;
        private string fieldsJSON;
        private bool isApproved;
        /// <summary>
        /// Minutes, not the batch's own unit: the constructor and CancelCommand multiply
        /// PieceworkBatch.LunchTime by 60 (0.5 becomes 30), and ToPieceworkBatch and ExecuteSave
        /// divide by 60 again.
        /// </summary>
        private decimal lunchTimeMinutes;
        private decimal rate;
        private string unit;
        private ObservableCollection<PiecemealRecordVM> records = new ObservableCollection<PiecemealRecordVM>();
        private bool showRecords;
        /// <summary>
        /// Holds one BeingEdited subscription per record, so a record's edit state follows the
        /// batch's; Records_CollectionChanged disposes and rebuilds the whole list.
        /// </summary>
        private List<IDisposable> recordsSubscriptions = new List<IDisposable>();
        private bool oldRecord;
        private bool isBeingEdited;
        /// <summary>
        /// Holds two subscriptions per record (its DataChanged and DeleteRequested), rebuilt
        /// together with recordsSubscriptions whenever Records changes.
        /// </summary>
        public List<IDisposable> batchSubscriptions = new List<IDisposable>();

        private decimal hourlyPay;
        private decimal suggestedRate;
        private float newLunch;

        public Guid BatchId
        {
            get
            {
                return batchId;
            }

            set
            {
                batchId = value;
                OnPropertyChanged("BatchId");
            }
        }

        public TimesheetActivity Activity
        {
            get
            {
                return activity;
            }

            set
            {
                activity = value;
                OnPropertyChanged("Activity");
                // Approval needs a non-null Activity, so the button state is re-evaluated here;
                // Description, Rate and Unit do the same.
                ApproveCommand?.RaiseCanExecuteChanged();
            }
        }

        public Location Location
        {
            get
            {
                return location;
            }

            set
            {
                location = value;
                OnPropertyChanged("Location");
            }
        }

        private DateTimeOffset CreatedAt
        {
            get
            {
                return createdAt;
            }

            set
            {
                createdAt = value;
                OnPropertyChanged("CreatedAt");
            }
        }

        public DateTimeOffset StartedAt
        {
            get
            {
                return startedAt;
            }

            set
            {
                startedAt = value;
                OnPropertyChanged("StartedAt");
            }
        }

        public DateTimeOffset FinishedAt
        {
            get
            {
                return finishedAt;
            }

            set
            {
                finishedAt = value;
                OnPropertyChanged("FinishedAt");
            }
        }

        public DateTime WorkDate
        {
            get
            {
                return workDate;
            }

            set
            {
                workDate = value;
                OnPropertyChanged("WorkDate");
            }
        }

        public string Creator
        {
            get
            {
                return creator;
            }

            set
            {
                creator = value;
                OnPropertyChanged("Creator");
            }
        }

        public string StationName
        {
            get
            {
                return stationName;
            }

            set
            {
                stationName = value;
                OnPropertyChanged("StationName");
            }
        }

        public string Description
        {
            get
            {
                return description;
            }

            set
            {
                description = value;
                OnPropertyChanged("Description");
                ApproveCommand?.RaiseCanExecuteChanged();

            }
        }

        public string FieldsJSON
        {
            get
            {
                return fieldsJSON;
            }

            set
            {
                fieldsJSON = value;
                OnPropertyChanged("FieldsJSON");
            }
        }

        public bool IsApproved
        {
            get
            {
                return isApproved;
            }

            set
            {
                isApproved = value;
                OnPropertyChanged("IsApproved");
                // Deletion depends on IsApproved, see CanDelete.
                DeleteBatchCommand?.RaiseCanExecuteChanged();
            }
        }

        

        public decimal LunchTimeMinutes
        {
            get
            {
                return lunchTimeMinutes;
            }

            set
            {
                lunchTimeMinutes = value;
                OnPropertyChanged("LunchTimeMinutes");

                // Each record recalculates its hourly rate from this batch, so a new lunch length
                // must be pushed to all of them.
                updateRecordRates();
            }
        }

        public decimal Rate
        {
            get
            {
                return rate;
            }

            set
            {
                rate = value;
                OnPropertyChanged("Rate");
                ApproveCommand?.RaiseCanExecuteChanged();

                updateRecordRates();
            }
        }

        public string Unit
        {
            get
            {
                return unit;
            }
            set
            {
                unit = value;
                OnPropertyChanged("Unit");
                ApproveCommand?.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<PiecemealRecordVM> Records
        {
            get
            {
                return records;
            }
            private set
            {
                records = value;
                OnPropertyChanged("Records");
            }
        }

        public bool ShowRecords
        {
            get
            {
                return showRecords;
            }

            set
            {
                showRecords = value;
                OnPropertyChanged("ShowRecords");
            }
        }

        public bool OldRecord
        {
            get
            {
                return oldRecord;
            }

            set
            {
                oldRecord = value;
                OnPropertyChanged("OldRecord");
                // CanEdit depends only on OldRecord.
                EditCommand?.RaiseCanExecuteChanged();
            }
        }

        public bool IsBeingEdited
        {
            get
            {
                return isBeingEdited;
            }

            set
            {
                isBeingEdited = value;
                OnPropertyChanged("IsBeingEdited");
                // Broadcasts the new edit state to each record subscribed in
                // Records_CollectionChanged. A Subject keeps no last value, so a record subscribed
                // later gets nothing until the next change.
                editSubject.OnNext(value);
                DeleteBatchCommand?.RaiseCanExecuteChanged();
            }
        }

        public decimal TotalAmountOfItems
        {
            get
            {
                // Zero when there are no records; recomputed on each read and only announced to
                // bindings by RecalculateStatistics.
                return Records.Sum(a => a.Quantity);
            }
        }

        public decimal TotalHours
        {
            get
            {
                // Per record: its own start and finish, or the batch's times when missing, minus
                // its own LunchTime as given, or the batch lunch converted to hours. Example:
                // batch 08:00 to 16:30 with 30 lunch minutes and a record with no overrides gives
                // 8.5 - 0.5 = 8.0 hours. The DateTime part of each offset is used, so the offsets
                // themselves are ignored.
                return Records.Sum(a => (decimal)((a.FinishTime ?? FinishedAt.DateTime) - (a.StartTime ?? StartedAt.DateTime)).TotalHours - (a.LunchTime.HasValue ? (decimal)a.LunchTime.Value : LunchTimeMinutes / 60m));
            }
        }

        public decimal HourlyPay
        {
            get
            {
                return hourlyPay;
            }

            set
            {
                hourlyPay = value;
                OnPropertyChanged("HourlyPay");
            }
        }

        public decimal SuggestedRate
        {
            get
            {
                return suggestedRate;
            }

            set
            {
                suggestedRate = value;
                OnPropertyChanged("SuggestedRate");
            }
        }

        public decimal TotalPayPiecemeal
        {
            get
            {
                // Uses the batch-wide rate for every record, e.g. 120 items at 0.25 give 30.
                return Records.Sum(a => a.Quantity * rate);
            }
        }

        public decimal AveragePerformance
        {
            get
            {
                // Average throws on an empty sequence, hence the early zero.
                if (Records is null || Records.Count <= 0)
                {
                    return 0;
                }

                // Averages items per hour across records, each weighing the same however long it
                // worked. Example: 40 items in 8 hours gives 5 and 10 items in 0 hours gives 10,
                // so the result is 7.5.
                return Records.Average(a => {
                    var hoursWorked = (decimal)a.CalculateHoursWorked(this);

                    // A record with zero hours counts its quantity as if worked in one hour
                    // instead of dividing by zero.
                    return a.Quantity / ((hoursWorked == 0m) ? 1.0m : hoursWorked);
                });
            }
        }

        public float NewLunch
        {
            get
            {
                return newLunch;
            }

            set
            {
                newLunch = value;
                OnPropertyChanged("NewLunch");
                SetLunchCommand.RaiseCanExecuteChanged();
            }
        }

        public List<TimesheetActivity> Activities
        {
            get
            {
                return activities;
            }

            set
            {
                activities = value;
                OnPropertyChanged("Activities");
            }
        }

        public List<Location> Locations
        {
            get
            {
                return locations;
            }

            set
            {
                locations = value;
                OnPropertyChanged("Locations");
            }
        }

        private List<Location> locations;
        private List<TimesheetActivity> activities;

        /// <summary>
        /// Emits the batch id when the record collection changes or any record reports a data
        /// change.
        /// </summary>
        public IObservable<Guid> DataChanged
        {
            get
            {
                return dataChangedSubject.AsObservable();
            }
        }

        public IObservable<Guid> ApprovalRequested
        {
            get
            {
                return approvalRequestedSubject.AsObservable();
            }
        }

        /// <summary>
        /// Carries the batch id, whether any batch-level field differs from the edit snapshot, and
        /// the ids of records whose description, employee or quantity differ.
        /// </summary>
        public IObservable<(Guid batchId, bool isBatchChanged, List<int> changedRecordIds)> SaveEditedRequested
        {
            get
            {
                return saveEditedRequestedSubject.AsObservable();
            }
        }

        /// <summary>
        /// Emits each new IsBeingEdited value; records subscribe to it to switch their own edit
        /// state.
        /// </summary>
        public IObservable<bool> BeingEdited
        {
            get
            {
                return editSubject.AsObservable();
            }
        }

        public IObservable<Guid> DeleteRequested
        {
            get
            {
                return deleteRequestedSubject.AsObservable();
            }
        }

        public IObservable<(Guid batch, CustomPieceworkRecord recordToDelete)> DeleteRecordRequested
        {
            get
            {
                return deleteRecordRequestedSubject.AsObservable();
            }
        }

        public IObservable<(Guid batch, float lunch)> SetLunchTimeRequested
        {
            get
            {
                return setLunchTimeRequestedSubject.AsObservable();
            }
        }
        

        private Subject<Guid> dataChangedSubject = new();
        private Subject<Guid> approvalRequestedSubject = new();
        private Subject<(Guid, bool, List<int>)> saveEditedRequestedSubject = new();
        private Subject<bool> editSubject = new();
        private Subject<Guid> deleteRequestedSubject = new();
        private Subject<(Guid batch, CustomPieceworkRecord recordToDelete)> deleteRecordRequestedSubject = new();
        private Subject<(Guid batchId, float lunch)> setLunchTimeRequestedSubject = new();

        /// <summary>
        /// Builds the commands only; SetLunchCommand is not created here, and Records has no
        /// collection handler attached.
        /// </summary>
        public PieceworkBatchVM()
        {
            ShowHideCommand ??= new DelegateCommand(ExecuteShowHideCommand);
            SaveChangesCommand ??= new DelegateCommand(ExecuteSave);
            ApproveCommand ??= new DelegateCommand(ExecuteApprove, CanApprove);
            EditCommand ??= new DelegateCommand(ExecuteStartEdit, CanEdit);
            CancelCommand ??= new DelegateCommand(ExecuteCancel);
            DeleteBatchCommand ??= new DelegateCommand(ExecuteDelete, CanDelete);
        }

        /// <summary>
        /// Fills the view model from a stored batch. Setters run during loading, so their
        /// notifications and command refreshes fire too.
        /// </summary>
        public PieceworkBatchVM(PieceworkBatch batch, IEnumerable<TimesheetActivity> activities, IEnumerable<Location> locations, bool isOld = false)
        {
            ShowHideCommand ??= new DelegateCommand(ExecuteShowHideCommand);
            SaveChangesCommand ??= new DelegateCommand(ExecuteSave);
            ApproveCommand ??= new DelegateCommand(ExecuteApprove, CanApprove);
            EditCommand ??= new DelegateCommand(ExecuteStartEdit, CanEdit);
            CancelCommand ??= new DelegateCommand(ExecuteCancel);
            DeleteBatchCommand ??= new DelegateCommand(ExecuteDelete, CanDelete);
            SetLunchCommand ??= new DelegateCommand(ExecuteSetLunch, CanSetLunch);
            // Attached before records are added, so each Add below emits DataChanged and rebuilds
            // every record subscription, n times for n records.
            Records.CollectionChanged += Records_CollectionChanged;
            // Activities and Locations are copied first, because CancelCommand later looks the
            // restored ids up in these lists.
            this.Activities = new List<TimesheetActivity>(activities);
            // SingleOrDefault gives null when no activity matches and throws if two share the id;
            // a null Activity blocks approval.
            this.Activity = activities.SingleOrDefault(a => a.Id == batch.ActivityId);
            this.Locations = new List<Location>(locations);
            this.Location = locations.SingleOrDefault(a => a.Id == batch.LocationId);

            BatchId = batch.BatchId;
            CreatedAt = batch.CreatedAt;
            Creator = batch.Creator;
            StationName = batch.StationName;
            Description = batch.Description;
            FinishedAt = batch.FinishedAt;
            IsApproved = batch.IsApproved;
            // Stored hours become minutes, e.g. 0.75 becomes 45.
            LunchTimeMinutes = batch.LunchTime * 60m;
            Rate = batch.Rate;
            StartedAt = batch.StartedAt;
            Unit = batch.Unit;
            WorkDate = batch.WorkDate;
            OldRecord = isOld;

            // Records are loaded in ascending order of quantity.
            foreach (var rec in batch.Records.OrderBy(a => a.Quantity))
            {
                Records.Add(new PiecemealRecordVM(rec));
            }

            // The Rate and LunchTimeMinutes setters above ran while Records was still empty, so
            // the rates are computed again once all records exist.
            updateRecordRates();
        }

        /// <summary>
        /// Runs on every add, remove, clear or reset. It rebuilds every subscription instead of
        /// tracking single items, so removed records stop feeding this batch and new ones start.
        /// </summary>
        private void Records_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            dataChangedSubject.OnNext(BatchId);

            // Old subscriptions are disposed first; otherwise records kept from before would be
            // subscribed twice and raise each event twice.
            recordsSubscriptions.ForEach(r => r.Dispose());
            recordsSubscriptions.Clear();
            foreach (var rec in Records)
            {
                recordsSubscriptions.Add(BeingEdited.Subscribe(rec.SwitchEditState));
            }
            recordsSubscriptions.ToList();

            batchSubscriptions.ForEach(a => a.Dispose());
            batchSubscriptions.Clear();
            // Record data changes refresh the approve and delete commands, and record delete
            // requests are passed upward tagged with this batch's id.
            foreach (var rec in Records)
            {
                batchSubscriptions.Add(rec.DataChanged.Subscribe(RaiseRecordsChanged));
                batchSubscriptions.Add(rec.DeleteRequested.Subscribe(RaiseRecordDeleteRequsted));
            }
            batchSubscriptions.ToList();
        }

        #region Commands
        #region Show/Hide records list
        public DelegateCommand ShowHideCommand { get; private set; }
        private void ExecuteShowHideCommand()
        {
            // Toggles only the visibility of the records list; ExecuteStartEdit also forces it on.
            ShowRecords = !ShowRecords;
        }
        #endregion

        #region Edit commands
        public DelegateCommand EditCommand { get; private set; }
        /// <summary>
        /// Takes a snapshot of the current state before editing, which SaveChangesCommand compares
        /// against and CancelCommand restores from.
        /// </summary>
        private void ExecuteStartEdit()
        {
            var recs = new List<CustomPieceworkRecord>();
            foreach (var rec in Records)
            {
                recs.Add(rec.ToPiecemealRecord());
            }

            // The snapshot stores lunch in hours, like stored batches. It reads activity.Id, so it
            // needs a selected Activity.
            _backupToRecoverFrom = new PieceworkBatch(batchId, description, workDate, unit, rate, lunchTimeMinutes / 60m, activity.Id, IsApproved, startedAt, finishedAt, creator, stationName, createdAt, recs, location?.Id);
            // Setting this pushes true to every record through BeingEdited and refreshes
            // DeleteBatchCommand.
            IsBeingEdited = true;
            ShowRecords = true;
        }
        /// <summary>
        /// Old records can never be edited; OldRecord is set from the constructor's isOld argument.
        /// </summary>
        private bool CanEdit()
        {
            return !OldRecord;
        }

        public DelegateCommand CancelCommand { get; private set; }
        private void ExecuteCancel()
        {
            // Edit mode ends first, so records leave edit state before the fields are restored.
            // The Rate and LunchTimeMinutes setters below recalculate the records that are about
            // to be replaced.
            IsBeingEdited = false;
            Description = _backupToRecoverFrom.Description;
            WorkDate = _backupToRecoverFrom.WorkDate;
            Unit = _backupToRecoverFrom.Unit;
            Rate = _backupToRecoverFrom.Rate;
            LunchTimeMinutes = _backupToRecoverFrom.LunchTime * 60m;
            // Activity and Location are looked up again by id in the lists copied at construction;
            // an id that is missing there restores as null.
            Activity = Activities.SingleOrDefault(a => a.Id == _backupToRecoverFrom.ActivityId);
            Location = Locations.SingleOrDefault(a => a.Id == _backupToRecoverFrom.LocationId);
            StartedAt = _backupToRecoverFrom.StartedAt;

            FinishedAt = _backupToRecoverFrom.FinishedAt;

            // Detached while the records are rebuilt from the snapshot, so the clear and each add
            // do not emit DataChanged or rebuild subscriptions. It is reattached afterwards and run
            // once to rebuild the subscriptions for the restored records.
            records.CollectionChanged -= Records_CollectionChanged;
            records.Clear();
            foreach (var rec in _backupToRecoverFrom.Records)
            {
                records.Add(new PiecemealRecordVM(rec));
            }
            updateRecordRates();
            records.CollectionChanged += Records_CollectionChanged;
            Records_CollectionChanged(records, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            OnPropertyChanged("Records");
        }
        #endregion

        #region Approve commands
        public DelegateCommand ApproveCommand { get; private set; }

        /// <summary>
        /// Approval needs an unapproved batch, a positive rate, a unit, an activity and valid
        /// records. Each record needs a name that is not empty and not "Not found", and a non-zero
        /// quantity. A batch with no records passes the record checks.
        /// </summary>
        private bool CanApprove()
        {
            if (IsApproved)
            {
                return false;
            }

            if (Rate <= 0)
            {
                return false;
            }

            if (string.IsNullOrEmpty(Unit))
            {
                return false;
            }

            if (Activity is null)
            {
                return false;
            }

            foreach (var rec in Records)
            {
                if (string.IsNullOrEmpty(rec.Name) || rec.Name == "Not found")
                {
                    return false;
                }
                if (rec.Quantity == 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only announces the request; IsApproved is not changed here.
        /// </summary>
        private void ExecuteApprove()
        {
            approvalRequestedSubject.OnNext(batchId);
        }
        #endregion

        #region Save commands
        public DelegateCommand SaveChangesCommand { get; private set; }
        /// <summary>
        /// Compares the current state with the snapshot from ExecuteStartEdit and reports what
        /// differs; it does not leave edit mode.
        /// </summary>
        private void ExecuteSave()
        {
            var isBatchChanged = false;
            // Lunch is compared in hours, like the snapshot, e.g. 45 minutes is compared as 0.75.
            if (_backupToRecoverFrom.ActivityId != Activity.Id
                || _backupToRecoverFrom.LocationId != Location?.Id
                || _backupToRecoverFrom.Description != Description
                || _backupToRecoverFrom.FinishedAt != FinishedAt
                || _backupToRecoverFrom.LunchTime != LunchTimeMinutes / 60m
                || _backupToRecoverFrom.Rate != Rate
                || _backupToRecoverFrom.StartedAt != StartedAt
                || _backupToRecoverFrom.Unit != Unit
                || _backupToRecoverFrom.WorkDate != WorkDate)
            {
                isBatchChanged = true;
            }
            var changedRecIds = new List<int>();
            foreach (var rec in Records)
            {
                // Single requires that each current record's id matches exactly one record in the
                // snapshot.
                var originalRec = _backupToRecoverFrom.Records.Single(a => a.Id == rec.Id);
                if (originalRec.Description != rec.Description
                    || originalRec.EmployeeId != rec.EmployeeId
                    || originalRec.Quantity != rec.Quantity)
                {
                    changedRecIds.Add(rec.Id);
                }
            }

            // The tuple goes to SaveEditedRequested subscribers; an empty id list with
            // isBatchChanged false means nothing differs.
            saveEditedRequestedSubject.OnNext((batchId, isBatchChanged, changedRecIds));
        }
        #endregion

        #region Delete commands
        public DelegateCommand DeleteBatchCommand { get; private set; }
        /// <summary>
        /// Deletion is offered only while editing an approved batch, and only if no record has a
        /// PayslipId yet.
        /// </summary>
        private bool CanDelete()
        {
            if (IsBeingEdited && IsApproved)
            {
                return !Records.Any(a => a.PayslipId.HasValue);
            }
            return false;
        }
        private void ExecuteDelete()
        {
            // The request is sent only when the user confirms with Yes in a modal message box.
            if (System.Windows.MessageBox.Show("Are you sure you want to delete this batch?", "Important decision", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
            {
                deleteRequestedSubject.OnNext(BatchId);
            }
        }
        #endregion

        #region Set new lunch commands
        public DelegateCommand SetLunchCommand { get; private set; }
        /// <summary>
        /// Accepts values from 0 to 1 inclusive; the value is sent as entered, without conversion
        /// to minutes.
        /// </summary>
        private bool CanSetLunch()
        {
            return NewLunch >= 0 && NewLunch <= 1;
        }
        private void ExecuteSetLunch()
        {
            // The local lunch fields are left unchanged; a SetLunchTimeRequested subscriber acts
            // on the request.
            setLunchTimeRequestedSubject.OnNext((batchId, NewLunch));
        }
        #endregion

        /// <summary>
        /// Handler for each record's DataChanged. The bool it receives is ignored: it re-announces
        /// the change at batch level and refreshes the commands whose conditions read record
        /// fields.
        /// </summary>
        private void RaiseRecordsChanged(bool mock)
        {
            dataChangedSubject.OnNext(batchId);
            ApproveCommand.RaiseCanExecuteChanged();
            DeleteBatchCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Forwards a record's delete request together with this batch's id.
        /// </summary>
        private void RaiseRecordDeleteRequsted(CustomPieceworkRecord record)
        {
            // Records with id 0 or -1 are not forwarded.
            if (record.Id == 0 || record.Id == -1) return;
            deleteRecordRequestedSubject.OnNext((batchId, record));
        }
        #endregion

        /// <summary>
        /// Must be called for the computed totals to update in bindings, since they raise no
        /// notification on their own.
        /// </summary>
        public void RecalculateStatistics(OrgConfig config)
        {
            OnPropertyChanged("TotalAmountOfItems");
            OnPropertyChanged("TotalHours");
            OnPropertyChanged("TotalPayPiecemeal");
            OnPropertyChanged("AveragePerformance");

            // Example: a casual rate of 25 and 16 total hours give 400.
            HourlyPay = config.CasualPayRate * TotalHours;
            var totalItems = TotalAmountOfItems;
            // With 200 items the 400 above gives a suggested rate of 2 per item; with no items the
            // rate is 0 instead of a division by zero.
            SuggestedRate = totalItems == 0 ? 0 : HourlyPay / totalItems;

            // Records recalculate last, after the batch statistics above have been updated.
            updateRecordRates();
        }

        /// <summary>
        /// Each record is given this whole batch, so it can read the batch's rate, times and lunch.
        /// </summary>
        private void updateRecordRates()
        {
            foreach (var rec in Records)
            {
                rec.RecalculateHourlyRate(this);
            }
        }

        /// <summary>
        /// Builds a new PieceworkBatch from the current state, with lunch converted back to hours.
        /// It needs a non-null Activity.
        /// </summary>
        public PieceworkBatch ToPieceworkBatch()
        {
            List<CustomPieceworkRecord> records = new(Records.Select(a => a.ToPiecemealRecord()));
            return new PieceworkBatch(BatchId, description, workDate, unit, rate, lunchTimeMinutes / 60m, Activity.Id, IsApproved, startedAt, finishedAt, creator, stationName, createdAt, records, Location?.Id);
        }

        /// <summary>
        /// Set only by ExecuteStartEdit; CancelCommand and SaveChangesCommand read it.
        /// </summary>
        private PieceworkBatch _backupToRecoverFrom;

        /// <summary>
        /// Shows the first five characters of the batch id, then the activity's description or, if
        /// there is no activity, the batch description.
        /// </summary>
        public override string ToString()
        {
            return BatchId.ToString().Substring(0, 5) + " " + (Activity?.Description ?? Description);
        }
    }
}
