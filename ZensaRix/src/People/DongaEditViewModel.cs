/*
 * Holds the editable values of one donga and its current occupants for a form, and passes results
 * out through two Rx subjects instead of saving anything itself. Load copies a Donga into the
 * properties, then fetches occupant summaries and occupancy records and pairs them into
 * CurrentDwellers, reporting the outcome on DongaLoaded. The save command is gated by
 * CanSaveChanges. Its enablement is re-queried whenever one of the four values it checks changes.
 * Running it emits a new Donga on DongaSaved for a subscriber to persist. Clear resets the form
 * values and empties the dwellers list.
 */
using System.Reactive.Subjects;
using Prism.Commands;
using Yummy.Employees;
using Yummy.Types;
using System.Collections.ObjectModel;
using System.Linq;
using System;
using System.Reactive.Linq;

namespace ZensaRix.People
{
    public class DongaEditViewModel: BindableBase
    {
        /// <summary>
        /// Exposed only through AsObservable in DongaLoaded and DongaSaved, so subscribers can
        /// listen but cannot push values into these subjects.
        /// </summary>
        private readonly Subject<bool> loadedSubject = new Subject<bool>();
        private readonly Subject<Donga> savedSubject = new Subject<Donga>();

        private readonly IEmployeeQuery employeeQuery;
        private readonly IDongasQuery dongasQuery;
        private int dongaId;
        private string dongaNumber;
        private short maxOccupants;
        private string notes;
        private decimal weeklyRentPerOccupant;
        private decimal defaultBond;
        private string message;
        private ObservableCollection<ExtendedDongaOccupancyViewModel> currentDwellers;
        /// <summary>
        /// Incremented by each Load. A load compares its own copy with this after its awaits, so
        /// only the latest call may fill CurrentDwellers or report on DongaLoaded.
        /// </summary>
        private int loadVersion;

        public int DongaId
        {
            get { return dongaId; }
            set
            {
                dongaId = value;
                OnPropertyChanged("DongaId");
            }
        }

        public string DongaNumber
        {
            get { return dongaNumber; }
            set
            {
                dongaNumber = value;
                OnPropertyChanged("DongaNumber");
                // Save enablement depends on this value, so the command re-queries CanSaveChanges.
                // Notes and Message skip this step because CanSaveChanges ignores them.
                SaveChangesCommand.RaiseCanExecuteChanged();
            }
        }

        public short MaxOccupants
        {
            get { return maxOccupants; }
            set
            {
                maxOccupants = value;
                OnPropertyChanged("MaxOccupants");
                SaveChangesCommand.RaiseCanExecuteChanged();
            }
        }

        public string Notes
        {
            get { return notes; }
            set
            {
                notes = value;
                OnPropertyChanged("Notes");
            }
        }

        public decimal WeeklyRentPerOccupant
        {
            get { return weeklyRentPerOccupant; }
            set
            {
                weeklyRentPerOccupant = value;
                OnPropertyChanged("WeeklyRentPerOccupant");
                SaveChangesCommand.RaiseCanExecuteChanged();
            }
        }

        public decimal DefaultBond
        {
            get { return defaultBond; }
            set
            {
                defaultBond = value;
                OnPropertyChanged("DefaultBond");
                SaveChangesCommand.RaiseCanExecuteChanged();
            }
        }

        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                OnPropertyChanged("Message");
            }
        }

        public ObservableCollection<ExtendedDongaOccupancyViewModel> CurrentDwellers
        {
            get { return currentDwellers; }
            set
            {
                currentDwellers = value;
                OnPropertyChanged("CurrentDwellers");
            }
        }

        public IObservable<bool> DongaLoaded
        {
            get { return loadedSubject.AsObservable(); }
        }

        public IObservable<Donga> DongaSaved
        {
            get { return savedSubject.AsObservable(); }
        }

        public DelegateCommand SaveChangesCommand { get; private set; }

        public DongaEditViewModel()
        {
        }

        public DongaEditViewModel(
            IEmployeeQuery employeeQuery,
            IDongasQuery dongasQuery)
        {
            this.employeeQuery = employeeQuery;
            this.dongasQuery = dongasQuery;
            SaveChangesCommand = new DelegateCommand(
                                ExecuteSaveChanges,
                                CanSaveChanges);
        }

        /// <summary>
        /// This is async void, so callers cannot await it. They learn the outcome only through
        /// DongaLoaded, which emits true on success and false if either query or the occupant
        /// matching throws. A load whose queries return after a newer Load started emits nothing.
        /// </summary>
        public async void Load(Donga donga)
        {
            DongaId = donga.DongaId;
            DongaNumber = donga.DongaNumber;
            MaxOccupants = donga.MaxOccupants;
            Notes = donga.Notes;
            WeeklyRentPerOccupant = donga.WeeklyRentPerOccupant;
            DefaultBond = donga.DefaultBond;
            // Taken after the property copies, so the form values always reflect the newest call
            // even while an older load is still awaiting its queries.
            var version = ++loadVersion;
            try
            {
                // The existing collection is reused and cleared rather than replaced, so a view
                // bound to it keeps its binding; only the first load creates it.
                if (CurrentDwellers == null)
                {
                    CurrentDwellers = new ObservableCollection<ExtendedDongaOccupancyViewModel>();
                }
                else
                {
                    CurrentDwellers.Clear();
                }

                var employeesTask = dongasQuery.GetDongaOccupants(donga.DongaId);

                // The summaries are awaited and copied to a list before the records query starts,
                // so the two requests run one after the other.
                var summaries = new System.Collections.Generic.List<EmployeeSummary>(
                    await employeesTask);

                var recordsTask = dongasQuery.GetDongaOccupancyRecordsAsync(donga.DongaId);

                var records = await recordsTask;
                // A newer Load has already cleared and begun refilling CurrentDwellers, so this
                // stale result is dropped without touching the list or the subject.
                if (version != loadVersion)
                {
                    return;
                }
                if (records != null)
                {
                    foreach (var record in records)
                    {
                        // Each record must match exactly one summary by EmployeeId, or Single
                        // throws and the catch runs; rows already added before that stay in the
                        // list.
                        CurrentDwellers.Add(
                            new ExtendedDongaOccupancyViewModel(summaries.Single(a => a.EmployeeId == record.EmployeeId), record, donga));
                    }
                }
                OnPropertyChanged("CurrentDwellers");
                loadedSubject.OnNext(true);

            }
            catch
            {
                if (version == loadVersion)
                    loadedSubject.OnNext(false);
            }
        }

        private void ExecuteSaveChanges()
        {
            // The last argument is the number of loaded dweller rows, not MaxOccupants. Nothing is
            // stored here; the subscriber to DongaSaved does the persisting.
            savedSubject.OnNext(
                new Donga(DongaId, DongaNumber, MaxOccupants, WeeklyRentPerOccupant, DefaultBond, Notes, CurrentDwellers.Count));
        }

        private bool CanSaveChanges()
        {

            // Example: the blank donga (-1, empty number, zeros) keeps Save disabled until a
            // number and non-zero occupants, rent and bond are entered. Each numeric check
            // compares with zero only.
            if (string.IsNullOrEmpty(DongaNumber))
            {
                return false;
            }

            if (MaxOccupants == 0)
            {
                return false;
            }

            if (WeeklyRentPerOccupant == 0)
            {
                return false;
            }
            if (DefaultBond == 0)
            {
                return false;
            }
            return true;
        }

        public void Clear()
        {
            // Each setter raises its change notification, and the number and numeric setters
            // re-query the save command, so Save ends up disabled.
            DongaId = 0;
            DongaNumber = null;
            MaxOccupants = 0;
            Notes = null;
            WeeklyRentPerOccupant = 0;
            DefaultBond = 0;
            Message = null;
            // The null check covers a Clear that runs before any Load has created the collection.
            CurrentDwellers?.Clear();
        }


    }
}
