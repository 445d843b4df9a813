/*
 * Drives the donga management page: it lists all dongas, loads the chosen one into a
 * DongaEditViewModel and persists edits that come back from it. A selection passes through a 250
 * ms debounce in ShowDonga before CurrentDonga.Load runs, and IsLoading stays set until
 * DongaLoaded reaches DongaLoadedHandler. A save emitted on DongaSaved is sent as a
 * DongaAddOrUpdateCommand over the message stream. After that the list is reloaded and the saved
 * donga loaded again. Status text goes to Message and is cleared after a fixed delay.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Prism.Commands;
using GalviVan.UI;
using Yummy.Employees;
using Yummy.Types;
using System.Reactive.Linq;
using Yummy.WpfShell.Common;

namespace ZensaRix.People
{
    public class DongasManagementViewModel : NavigationViewModelBase
    {
        private readonly IEmployeeQuery employeeQuery;
        private readonly IDongasQuery dongasQuery;
        private readonly IMessageStream messageStream;
        /// <summary>
        /// Holds the most recent selection waiting out its debounce; ShowDonga compares against it
        /// to drop superseded selections.
        /// </summary>
        private Donga toProcess;
        private ObservableCollection<Donga> dongas;
        private Donga selectedDonga;
        /// <summary>
        /// Keeps the two subscriptions made in the constructor to CurrentDonga's load and save
        /// streams.
        /// </summary>
        private IDisposable[] subscriptions;
        private bool itemLoaded;
        private string message;
        private bool isLoading;

        public LoadingViewModel LoadingVM { get; set; } = new LoadingViewModel();

        public ObservableCollection<Donga> Dongas
        {
            get { return dongas; }
            set
            {
                dongas = value;
                OnPropertyChanged("Dongas");
            }
        }

        public Donga SelectedDonga
        {
            get { return selectedDonga; }
            set
            {
                selectedDonga = value;
                OnPropertyChanged("SelectedDonga");
                // A null selection loads nothing and leaves CurrentDonga as it was.
                if (selectedDonga != null)
                {
                    ShowDonga(selectedDonga);
                }
            }
        }

        public DongaEditViewModel CurrentDonga { get; set; }

        public override string Title
        {
            get { return "Dongas management"; }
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

        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                OnPropertyChanged("Message");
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

        public DelegateCommand AddDongaCommand { get; private set; }

        public DongasManagementViewModel()
        {
            CurrentDonga = new DongaEditViewModel();
            AddDongaCommand = new DelegateCommand(ExecuteAddDonga);
        }

        public DongasManagementViewModel(
          IMessageStream messageStream,
          IDongasQuery dongasQuery,
          IEmployeeQuery employeeQuery)
        {
            this.messageStream = messageStream;
            this.employeeQuery = employeeQuery;
            this.dongasQuery = dongasQuery;
            CurrentDonga = new DongaEditViewModel(employeeQuery, dongasQuery);
            AddDongaCommand = new DelegateCommand(ExecuteAddDonga);
            // These route load results and save requests from the edit model to this page; the
            // parameterless constructor makes neither subscription.
            subscriptions = new IDisposable[]
                                {
                                    CurrentDonga.DongaLoaded.Subscribe(DongaLoadedHandler),
                                    CurrentDonga.DongaSaved.Subscribe(DongaSavedHandler)
                                };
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

        public async void LoadAsync()
        {
            try
            {
				IsLoading = true;
				// The old collection is emptied before the fetch so stale rows disappear while
				// loading, then a new collection built from the result replaces it.
				if (Dongas != null)
				{
					Dongas.Clear();
				}
				var list = await dongasQuery.GetDongasAsync();
				Dongas = new ObservableCollection<Donga>(list);
				// After a reload no donga is being edited, so the form is reset and hidden through
				// ItemLoaded.
				CurrentDonga?.Clear();
				ItemLoaded = false;
				IsLoading = false;
            }
            catch
            {
                IsLoading = false;
                Message = "Failed to obtain list of dongas. Check the internet and try again.";
                // The failure message shows for four seconds and is then cleared.
                await Task.Delay(4000);
                Message = null;
            }
        }

        private async void ShowDonga(Donga item)
        {
            toProcess = item;
            // Example: selecting A then B within 250 ms sets toProcess to B, so A's call sees a
            // mismatch after its delay and returns; only B is loaded.
            await Task.Delay(250);
            if (toProcess != item)
            {
                return;
            }
            CurrentDonga.Load(item);
            // Load returns at its first await, so this flag is set while the queries run and is
            // cleared by DongaLoadedHandler when the result arrives.
            IsLoading = true;
        }

        private async void DongaLoadedHandler(bool loaded)
        {
            IsLoading = false;
            // ItemLoaded follows the result, so a failed load hides the form while the error shows
            // for three seconds.
            ItemLoaded = loaded;
            if (!loaded)
            {
                Message = "Could not load donga";
                await Task.Delay(3000);
                Message = null;
            }
        }

        private async void DongaSavedHandler(Donga toSave)
        {
            // Each send gets a fresh Guid as its command id.
            var command = new DongaAddOrUpdateCommand(Guid.NewGuid(), toSave);
            var result = await messageStream.SendAsync(command);
            if (result.Success)
            {
                try
                {
					var list = await dongasQuery.GetDongasAsync();
					Dongas = new ObservableCollection<Donga>(list);
					// The saved donga is found again by number, because a newly added donga is
					// sent with id -1 and its real id is only known after the reload. If no row
					// matches, Load is skipped, since Load is async void and does
					// not guard against null.
					var saved = dongas.FirstOrDefault(a => a.DongaNumber == CurrentDonga.DongaNumber);
					if (saved != null)
					{
						CurrentDonga.Load(saved);
					}
					Message = "Donga info successfully updated";
                }
                catch
                {
                    // Reached when the save succeeded but reloading the list threw; the save is
                    // not sent again.
                    Message = "Donga info successfully updated. Lists update failed.";
                }
                await Task.Delay(4000);
                Message = null;
            }
            else
            {
                Message = "Error while saving the donga. Check the internet and try again.";
                await Task.Delay(5000);
                Message = null;
            }
        }

        private void ExecuteAddDonga()
        {
            // Loading a blank donga empties the form so a new one can be entered, and its zero
            // values keep Save disabled until the checked fields are filled.
            CurrentDonga.Load(new Donga(-1, string.Empty, 0, 0, 0, string.Empty, 0));
            IsLoading = true;
        }

    }
}
