/*
 * Drives the donga occupancy page: a searchable employee list, the selected employee's assignment
 * in an EmployeeAssignmentViewModel, and that employee's past occupancy records in CurrentHistory.
 * A selection is debounced by 250 ms. After that the assignment load and the history load both
 * start, and historyVersion keeps a slower history load from overwriting a newer one. Three
 * streams from the assignment model become unassign and add-or-update commands sent over the
 * message stream, followed by reloads.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Data;
using GalviVan.UI;
using Yummy.WpfShell.Common;
using Yummy.Employees;
using Yummy.Types;

namespace ZensaRix.People
{
    public class DongasOccupancyViewModel : NavigationViewModelBase, IPeoplePage
    {
        private readonly IDongasQuery dongasQuery;
        private readonly IEmployeeQuery employeeQuery;
        private IMessageStream messageStream;
        /// <summary>
        /// Most recent selection waiting out the debounce in Load.
        /// </summary>
        private EmployeeSummary toProcess;
        private ObservableCollection<ExtendedDongaOccupancyViewModel> currentHistory;
        /// <summary>
        /// Replaced together with EmployeesView in LoadAsync, because the view wraps this
        /// particular collection instance.
        /// </summary>
        private ObservableCollection<EmployeeSummary> Employees;
        private EmployeeSummary selectedEmployee;
        private string message;
        /// <summary>
        /// True while an occupancy record update is being sent; records emitted meanwhile are
        /// ignored, not queued.
        /// </summary>
        private bool saving;
        private bool isLoading;
        private bool itemLoaded;
        private string searchSeed;
        private IDisposable[] subscriptions;
        /// <summary>
        /// Incremented by each LoadEmployeeHistory call; a call whose copy no longer matches drops
        /// its results.
        /// </summary>
        private int historyVersion;

        public ObservableCollection<ExtendedDongaOccupancyViewModel> CurrentHistory
        {
            get { return currentHistory; }
            set
            {
                currentHistory = value;
                OnPropertyChanged("CurrentHistory");
            }
        }

        /// <summary>
        /// An auto-property, so LoadAsync raises its change notification by hand after building a
        /// new view.
        /// </summary>
        public ListCollectionView EmployeesView { get; set; }

        public EmployeeSummary SelectedEmployee
        {
            get { return selectedEmployee; }
            set
            {
                selectedEmployee = value;
                OnPropertyChanged("SelectedEmployee");
                if (selectedEmployee != null)
                {
                    // The employee is not loaded straight away; Load waits 250 ms and goes on only
                    // if this is still the latest selection.
                    Load(selectedEmployee);
                }
            }
        }

        public EmployeeAssignmentViewModel CurrentEmployee { get; set; }

        public override string Title { get; protected set; } = "Donga occupancy";

        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                OnPropertyChanged();
            }
        }

        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                isLoading = value;
                this.OnPropertyChanged("IsLoading");
            }
        }

        public bool ItemLoaded
        {
            get { return itemLoaded; }
            set
            {
                itemLoaded = value;
                OnPropertyChanged();
            }
        }

        public string SearchSeed
        {
            get { return searchSeed; }
            set
            {
                searchSeed = value;
                OnPropertyChanged();
                // Refresh re-runs FindMatches over every employee, so the list narrows with each
                // change to the seed.
                EmployeesView.Refresh();
            }
        }

        public LoadingViewModel LoadingVM { get; set; } = new LoadingViewModel();

        public DongasOccupancyViewModel()
        {
        }

        public DongasOccupancyViewModel(
            IMessageStream messageStream,
            IEmployeeQuery employeeQuery,
            IDongasQuery dongasQuery)
        {
            this.employeeQuery = employeeQuery;
            this.dongasQuery = dongasQuery;
            this.messageStream = messageStream;
            CurrentEmployee = new EmployeeAssignmentViewModel(dongasQuery);
            Employees = new ObservableCollection<EmployeeSummary>();
            EmployeesView = new ListCollectionView(Employees);
            EmployeesView.Filter = FindMatches;
            // These connect load results, unassign requests and record saves from CurrentEmployee
            // to the handlers below.
            subscriptions = new IDisposable[]
                                {
                                    CurrentEmployee.EmployeeLoaded.Subscribe(EmployeeLoadedHandler),
                                    CurrentEmployee.EmployeeUnassigned.Subscribe(KeyReturnedAndUnassignedHandler),
                                    CurrentEmployee.EmployeeAssignedOrUpdated.Subscribe(AddOrUpdateOccupancyRecord)
                                };
        }

        private async void Load(EmployeeSummary employee)
        {
            toProcess = employee;
            await Task.Delay(250);
            if (toProcess != employee)
            {
                return;
            }
            // CurrentEmployee.Load reports through EmployeeLoaded, whose handler clears IsLoading.
            // The history load is awaited separately and does not touch IsLoading.
            IsLoading = true;
            CurrentEmployee.Load(employee);
            await LoadEmployeeHistory(employee);
        }

        private async void EmployeeLoadedHandler(bool loaded)
        {
            IsLoading = false;
            if (!loaded)
            {
                Message = "Could not load employee rental details";
                await Task.Delay(2000);
                Message = null;
            }
            // On failure this runs only after the two-second message, so ItemLoaded drops to false
            // once the message has been cleared.
            ItemLoaded = loaded;
        }

        private async Task<bool> LoadEmployeeHistory(EmployeeSummary employee)
        {
            // The list is cleared before the queries, so the previous employee's history vanishes
            // while the new one loads.
            var version = ++historyVersion;
            if (CurrentHistory == null)
            {
                CurrentHistory = new ObservableCollection<ExtendedDongaOccupancyViewModel>();
            }
            else
            {
                CurrentHistory.Clear();
            }

            try
            {
                var records = await dongasQuery.GetPreviousOccupancyRecordsAsync(employee.EmployeeId);
                // All dongas are fetched so each record can be paired with its donga. Example: a
                // record with DongaId 7 needs exactly one donga with id 7, otherwise Single throws
                // and the catch runs.
                var donga = await dongasQuery.GetDongasAsync();
                if (version != historyVersion)
                {
                    // A superseded call reports success, since its result is discarded rather than
                    // failed.
                    return true;
                }
                foreach (var rec in records)
                {
                    CurrentHistory.Add(new ExtendedDongaOccupancyViewModel(
                        employee,
                        rec,
                        donga.Single(a => a.DongaId == rec.DongaId)));
                }
                return true;
            }
            catch (Exception ex)
            {
                // The message shows and clears on its own without being awaited, so false is
                // returned immediately.
                var t = Task.Run(async () =>
                {
                    Message = "History request failed " + ex.Message;
                    await Task.Delay(3000);
                    Message = null;
                    return;
                });

                // Only the current call may clear the list, so an older failure does not wipe a
                // newer load's rows.
                if (version == historyVersion)
                {
                    CurrentHistory.Clear();
                }
                return false;
            }
        }

        /// <summary>
        /// On success the steps run in order: reload the assignment, reload the dongas, then reload
        /// the history only if the dongas reloaded. Any false result gives the partial-success
        /// message.
        /// </summary>
        private async void KeyReturnedAndUnassignedHandler((int personId, DateTime unassignDate) request)
        {
            var command = new ReturnKeyAndUnassignFromDongaCommand(Guid.NewGuid(), request.personId, request.unassignDate);
            var result = await messageStream.SendAsync(command);
            if (result.Success)
            {
                CurrentEmployee.Load(CurrentEmployee.Summary);
                var success = await CurrentEmployee.ReloadDongas();
                if (success)
                {
                    success = await LoadEmployeeHistory(CurrentEmployee.Summary);
                }
                if (success)
                {
                    Message = $"Employee {CurrentEmployee.Summary.EmployeeId} successfully unassigned.";
                    await Task.Delay(4000);
                    Message = null;
                }
                else
                {
                    Message = "Employee successfully unassigned. Error while updating lists";
                    await Task.Delay(4000);
                    Message = null;
                }
            }
            else
            {
                Message = "Could not unassign employee, try again";
                await Task.Delay(2000);
                Message = null;
            }
        }

        private async void AddOrUpdateOccupancyRecord(DongaOccupancyRecord rec)
        {
            // The flag is reset only after the result message has been shown and cleared, so
            // records are dropped for the whole send plus two or four seconds.
            if (!saving)
            {
                saving = true;
                var toSubmit = new DongaOccupancyAddOrUpdateCommand(Guid.NewGuid(), rec);
                var result = await messageStream.SendAsync(toSubmit);
                if (result.Success)
                {
                    // The assignment is reloaded in both branches, after the message delay; the
                    // history is not reloaded here.
                    var success = await CurrentEmployee.ReloadDongas();
                    if (success)
                    {
                        Message = $"Record successfully updated";
                        await Task.Delay(2000);
                        Message = null;
                        CurrentEmployee.Load(CurrentEmployee.Summary);
                    }
                    else
                    {
                        Message = $"Record successfully updated, donga list update failed, amount of dwellers may be incorrect";
                        await Task.Delay(4000);
                        Message = null;
                        CurrentEmployee.Load(CurrentEmployee.Summary);
                    }

                }
                else
                {
                    Message = $"Record update failed";
                    await Task.Delay(2000);
                    Message = null;
                }
                saving = false;
            }
        }

        private bool FindMatches(object summary)
        {
            if (string.IsNullOrEmpty(SearchSeed))
            {
                return true;
            }

            var item = summary as EmployeeSummary;

            // Any letter switches to name search; a seed with no letters searches by employee id
            // instead.
            if (SearchSeed.Any(a => Char.IsLetter(a)))
            {
                string[] searchTerms = SearchSeed.Split(' ');
                searchTerms = searchTerms.Where(a => !string.IsNullOrEmpty(a)).ToArray();
                // A single term must be the start of the first, last or known-as name, compared in
                // lower case; example: "sm" matches "Smith" but not "Osmond".
                if (searchTerms.Length == 1)
                {
                    foreach (var term in searchTerms)
                    {
                        if (item.FirstName?.ToLower().StartsWith(term.ToLower(), StringComparison.Ordinal) == true)
                        {
                            return true;
                        }

                        if (item.LastName?.ToLower().StartsWith(term.ToLower(), StringComparison.Ordinal) == true)
                        {
                            return true;
                        }

                        if (item.KnownAs?.ToLower().StartsWith(term.ToLower(), StringComparison.Ordinal) == true)
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    // With several terms, i counts field hits rather than terms, so a term found
                    // in two fields adds two. Example: "jo sm" against first name John and last
                    // name Smith gives 1 + 1, and 2 >= 2 passes.
                    int i = 0;
                    foreach (var term in searchTerms)
                    {
                        if (item.FirstName?.ToLower().Contains(term.ToLower()) == true)
                        {
                            i++;
                        }

                        if (item.LastName?.ToLower().Contains(term.ToLower()) == true)
                        {
                            i++;
                        }

                        if (item.KnownAs?.ToLower().Contains(term.ToLower()) == true)
                        {
                            i++;
                        }
                    }

                    if (i >= searchTerms.Length)
                    {
                        return true;
                    }

                    {
                        return false;
                    }
                }

                return false;
            }
            else
            {
                // Id search is a substring test on the decimal id; example: seed "12" matches
                // employee 3125.
                if (item.EmployeeId.ToString().Contains(SearchSeed))
                {
                    return true;
                }
                return false;
            }
        }

        public override void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            LoadAsync();
        }

        public override void OnNavigatedFrom()
        {
            base.OnNavigatedFrom();
        }

        public async Task LoadAsync()
        {
            if (Employees != null)
            {
                Employees.Clear();
            }
            // The old collection is emptied before the await, so the list shows empty while
            // employees are fetched.
            var employees = await this.employeeQuery.GetAllAsync();
            Employees = new ObservableCollection<EmployeeSummary>(employees);
            // A new view is needed because the old one wraps the previous collection, and its
            // filter has to be set again.
            EmployeesView = new ListCollectionView(Employees);
            EmployeesView.Filter = FindMatches;
            OnPropertyChanged("EmployeesView");
        }

    }
}
