/*
 * Drives a screen for assigning an employee to a donga, editing that assignment, and ending it by
 * recording when the key came back. Load fetches the donga list once, with a placeholder entry at
 * index 0, and then fetches the employee's occupancy record. It either fills the bound properties
 * from that record or resets them, and reports the outcome on EmployeeLoaded. Property setters
 * re-query command availability, so buttons enable and disable as state changes. Saving and
 * unassigning persist nothing here; they publish the gathered record, or an (occupancy id, return
 * date) pair, for a subscriber to act on.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Prism.Commands;
using Yummy.Employees;
using Yummy.Types;

namespace ZensaRix.People
{
    public class EmployeeAssignmentViewModel : BindableBase
    {
        /// <summary>
        /// Placeholder with id -1 that sits first in the list, so the selector has a default entry.
        /// CanSave rejects it by reference, and its zero rent becomes WeeklyRent whenever it is
        /// selected.
        /// </summary>
        readonly Donga mockDonga = new Donga(-1, "Select donga", 0, 0m, 0m, "This donga is just for selection default purposes", 0);
        readonly IDongasQuery query;
        private int? occupancyId;
        private bool assigned;
        private bool assigning;
        private Donga selectedDonga;
        private DateTime assignedAt;
        private DateTime? keyIssuedOn;
        private DateTime? keyReturnedOn;
        private DateTime? selectedKeyReturnedOn;
        private bool finishingOccupancy;
        private bool rentalAgreementSigned;
        private decimal moneyOwing;
        private decimal weeklyRent;
        private ObservableCollection<Donga> dongas;
        private DongaOccupancyRecord record;
        private EmployeeSummary summary;
        private string message;
        /// <summary>
        /// Null when the employee has no occupancy record. ExecuteGetKeyAndUnassign reads its
        /// Value, so the unassign path depends on it being set.
        /// </summary>
        private int? OccupancyId
        {
            get => occupancyId;
            set
            {
                occupancyId = value;
                OnPropertyChanged();
                StartUnassigningCommand.RaiseCanExecuteChanged();
                SaveCommand.RaiseCanExecuteChanged();
            }
        }
        public bool Assigned
        {
            get => assigned;
            set
            {
                assigned = value;
                OnPropertyChanged();
                AssignCommand.RaiseCanExecuteChanged();
            }
        }
        public bool Assigning
        {
            get => assigning;
            set
            {
                assigning = value;
                OnPropertyChanged();
                CancelCommand.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// A non-null selection copies that donga's per-occupant rent into WeeklyRent; null leaves
        /// WeeklyRent as it was. Load sets WeeklyRent after this, so a stored record's rent
        /// replaces the donga default.
        /// </summary>
        public Donga SelectedDonga
        {
            get => selectedDonga;
            set
            {
                selectedDonga = value;
                OnPropertyChanged();
                if (selectedDonga != null)
                {
                    WeeklyRent = selectedDonga.WeeklyRentPerOccupant;
                }
                SaveCommand.RaiseCanExecuteChanged();
            }
        }
        public DateTime AssignedAt
        {
            get => assignedAt;
            set { assignedAt = value; OnPropertyChanged(); }
        }
        public DateTime? KeyIssuedOn
        {
            get => keyIssuedOn;
            set
            {
                keyIssuedOn = value;
                OnPropertyChanged();
                StartUnassigningCommand.RaiseCanExecuteChanged();
            }
        }
        public DateTime? KeyReturnedOn
        {
            get => keyReturnedOn;
            set
            {
                keyReturnedOn = value;
                OnPropertyChanged();
                StartUnassigningCommand.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// The return date the user picks while finishing an occupancy, kept apart from
        /// KeyReturnedOn, which mirrors the loaded record.
        /// </summary>
        public DateTime? SelectedKeyReturnedOn
        {
            get => selectedKeyReturnedOn;
            set
            {
                selectedKeyReturnedOn = value;
                OnPropertyChanged();
                ReturnKeyAndUnassignCommand.RaiseCanExecuteChanged();
            }
        }
        public bool FinishingOccupancy
        {
            get => finishingOccupancy;
            set
            {
                finishingOccupancy = value;
                OnPropertyChanged();
            }
        }
        public bool RentalAgreementSigned
        {
            get => rentalAgreementSigned;
            set { rentalAgreementSigned = value; OnPropertyChanged(); }
        }
        public decimal MoneyOwing
        {
            get => moneyOwing;
            set { moneyOwing = value; OnPropertyChanged(); }
        }
        public decimal WeeklyRent
        {
            get => weeklyRent;
            set { weeklyRent = value; OnPropertyChanged(); }
        }
        public ObservableCollection<Donga> Dongas
        {
            get => dongas;
            set { dongas = value; OnPropertyChanged(); }
        }
        public EmployeeSummary Summary
        {
            get => summary;
            private set { summary = value; OnPropertyChanged(); }
        }
        public string Message
        {
            get => message;
            set { message = value; OnPropertyChanged(); }
        }
        /// <summary>
        /// The subjects stay private and are exposed through AsObservable, so subscribers can
        /// listen but cannot push values.
        /// </summary>
        readonly Subject<bool> loadedSubject = new Subject<bool>();
        readonly Subject<(int, DateTime)> unassignedSubject = new Subject<(int, DateTime)>();
        readonly Subject<DongaOccupancyRecord> assignedOrUpdatedSubject = new Subject<DongaOccupancyRecord>();
        public IObservable<bool> EmployeeLoaded => loadedSubject.AsObservable();
        public IObservable<(int, DateTime)> EmployeeUnassigned => unassignedSubject.AsObservable();
        public IObservable<DongaOccupancyRecord> EmployeeAssignedOrUpdated => assignedOrUpdatedSubject.AsObservable();
        public DelegateCommand AssignCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }
        public DelegateCommand StartUnassigningCommand { get; private set; }
        public DelegateCommand CancelUnassigningCommand { get; private set; }
        public DelegateCommand ReturnKeyAndUnassignCommand { get; private set; }
        public DelegateCommand EditCommand { get; private set; }
        public EmployeeAssignmentViewModel(IDongasQuery dongasQuery)
        {
            query       = dongasQuery;
            AssignCommand               = new DelegateCommand(ExecuteAssign,                CanAssign);
            StartUnassigningCommand     = new DelegateCommand(ExecuteStartUnassigning);
            CancelUnassigningCommand    = new DelegateCommand(ExecuteCancelUnassigning);
            ReturnKeyAndUnassignCommand = new DelegateCommand(ExecuteGetKeyAndUnassign,     CanGetKeyAndUnassign);
            SaveCommand                 = new DelegateCommand(ExecuteSave,                 CanSave);
            CancelCommand               = new DelegateCommand(ExecuteCancel,               CanCancel);
            EditCommand                 = new DelegateCommand(ExecuteEdit);
        }
        /// <summary>
        /// Because this is async void, callers cannot await it and must watch EmployeeLoaded for
        /// completion. The reset steps run before the first await, so stale unassign state clears
        /// at once.
        /// </summary>
        public async void Load(EmployeeSummary employee)
        {
            SelectedKeyReturnedOn = null;
            ExecuteCancelUnassigning();
            Summary = employee;
            try
            {
                // The list is fetched only when it is missing or empty; later loads reuse it, and
                // ReloadDongas is the way to refresh it.
                if (Dongas == null || Dongas.Count == 0)
                {
                    var dongas = await query.GetDongasAsync();
                    Dongas     = new ObservableCollection<Donga>(dongas);
                    Dongas.Insert(0, mockDonga);
                }
                // A null record means the employee is unassigned, and the form resets to defaults.
                var info   = await query.GetDongaOccupancyRecordAsync(employee.EmployeeId);
                record     = info;
                if (info == null)
                {
                    Assigned   = false;
                    Assigning  = false;
                    Clear();
                }
                else
                {
                    Assigned            = true;
                    Assigning           = false;
                    OccupancyId         = info.Id;
                    AssignedAt          = info.AssignedAt;
                    KeyIssuedOn         = info.KeyIssuedOn;
                    KeyReturnedOn       = info.KeyReturnedOn;
                    RentalAgreementSigned = info.RentalAgreementSigned;
                    // Single throws when the record's DongaId is absent from the list or appears
                    // twice. The catch reports that as false, and properties already set above
                    // keep their new values.
                    SelectedDonga       = Dongas.Single(a => a.DongaId == info.DongaId);
                    MoneyOwing          = info.BondRentToCollect;
                    WeeklyRent          = info.WeeklyRent;
                }
                loadedSubject.OnNext(true);
            }
            catch (Exception)
            {
                loadedSubject.OnNext(false);
            }
        }
        void ExecuteAssign()        => Assigning = true;
        bool CanAssign()            => !Assigned;
        void ExecuteSave()
        {
            var data = GatherData();
            assignedOrUpdatedSubject.OnNext(data);
        }
        /// <summary>
        /// The check is by reference against the placeholder, so only a real donga enables saving.
        /// </summary>
        bool CanSave() => SelectedDonga != mockDonga && SelectedDonga != null;
        void ExecuteGetKeyAndUnassign()
        {
            // Both Value reads rely on CanGetKeyAndUnassign having confirmed that OccupancyId and
            // SelectedKeyReturnedOn are set.
            unassignedSubject.OnNext((OccupancyId.Value, SelectedKeyReturnedOn.Value));
        }
        bool CanGetKeyAndUnassign()
        {
            if (!OccupancyId.HasValue)
            {
                return false;
            }
            // The return date must be strictly later than the issue date. A key issued and
            // returned on the same day yields false, and a key never issued also yields false.
            if (OccupancyId.HasValue && KeyIssuedOn is DateTime issued && SelectedKeyReturnedOn is DateTime selected)
            {
                return issued < selected;
            }
            return false;
        }
        void ExecuteCancelUnassigning()   => FinishingOccupancy = false;
        void ExecuteStartUnassigning()    => FinishingOccupancy = true;
        void ExecuteEdit() => Assigning = true;
        bool CanCancel() => Assigning;
        void ExecuteCancel() => Assigning = false;
        void Clear()
        {
            OccupancyId         = null;
            Assigned            = false;
            Assigning           = false;
            // A fresh assignment defaults to today's date with the time part removed.
            AssignedAt          = DateTime.Now.Date;
            KeyIssuedOn         = null;
            KeyReturnedOn       = null;
            RentalAgreementSigned = false;
            // This disables Save and, through the setter, sets WeeklyRent to the placeholder's 0.
            SelectedDonga       = mockDonga;
            MoneyOwing          = 0m;
        }
        DongaOccupancyRecord GatherData()
        {
            // A new record gets id -1 and takes rent and bond from the selected donga's defaults,
            // not from the WeeklyRent or MoneyOwing properties.
            if (record == null)
            {
                return new DongaOccupancyRecord(-1,
                                        SelectedDonga.DongaId,
                                        Summary.EmployeeId,
                                        AssignedAt,
                                        null,
                                        SelectedDonga.WeeklyRentPerOccupant,
                                        SelectedDonga.DefaultBond,
                                        RentalAgreementSigned,
                                        KeyIssuedOn,
                                        KeyReturnedOn);
            }
            // The loaded record is changed in place and the same instance is returned. Only the
            // key dates and the agreement flag carry over, so its donga, date and rent stay as
            // they were loaded.
            record.KeyIssuedOn              = KeyIssuedOn;
            record.KeyReturnedOn            = KeyReturnedOn;
            record.RentalAgreementSigned    = RentalAgreementSigned;
            return record;
        }
        /// <summary>
        /// Clears and refills the existing collection, rather than replacing it, so bound views see
        /// the change, then puts the placeholder back at index 0. If the fetch fails, the list is
        /// untouched, because clearing happens only after the await.
        /// </summary>
        public async Task<bool> ReloadDongas()
        {
            try
            {
                var records = await query.GetDongasAsync();
                Dongas.Clear();
                foreach (var donga in records)
                {
                    Dongas.Add(donga);
                }
                Dongas.Insert(0, mockDonga);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
