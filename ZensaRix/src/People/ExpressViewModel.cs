/*
 * Backs the quick ID page: a form for one new employee's names, contractor, optional recruiter,
 * passport number and photo, plus the list of rows created from it. LoadAsync fills the contractor
 * and recruiter lists and resets the form. Create reads the form in ReadInput, puts a new
 * ExpressEmployeeCreatingVM at the top of the list and sends the creation event. Once that is
 * sent, it leaves the row to wait for its id and upload photos without awaiting either, and clears
 * the form for the next person. Each row's Print stream is wired to printIdCard, which turns the
 * row into a card and prints it.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Printing;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Dorrafen.Report;
using Yummy.App;
using GalviVan.UI;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.Types;
using Yummy.Worker;
using ZensaRix.People.Employees;
using ZensaRix.Printing;
using ZensaRix.Utils;

namespace ZensaRix.People
{
    public class ExpressViewModel: NavigationViewModelBase, IPeoplePage
    {
        readonly FarmAppSettings farmApp;              // This are the global app settings

        // These are local copies...
        readonly IMessageStream mediator;
        readonly IContractorQuery contractorQuery;
        readonly IEmployeeQuery employeeQuery;

        /// <summary>
        /// Rows created on this page, newest at index 0. Employees is the view bound over it.
        /// </summary>
        readonly ObservableCollection<ExpressEmployeeCreatingVM> expressList;

        IEnumerable<Contractor> allcontractors;
        /// <summary>
        /// Filled by LoadLists from one contractor query: non-recruiters go here and recruiters go
        /// into recruiterList. Each list backs one of the two views.
        /// </summary>
        ObservableCollection<Contractor> contractorList;
        ObservableCollection<Contractor> recruiterList;

        IDisposable saveSubscription;

        IAppConfig appConfig;

        #region Constructors

        /// <summary>
        /// Fills the list with three sample rows from makeTestEmployee and sets up the views only.
        /// farmApp, both queries, the commands and CameraVM stay unset in this constructor.
        /// </summary>
        public ExpressViewModel()
        {
            this.Message = "Loading...";

            this.Title = "ID Express";
            expressList = new ObservableCollection<ExpressEmployeeCreatingVM>();
            expressList.Add(makeTestEmployee());
            expressList.Add(makeTestEmployee());
            expressList.Add(makeTestEmployee());

            this.Employees = new ListCollectionView(expressList);

            contractorList = new ObservableCollection<Contractor>();
            recruiterList = new ObservableCollection<Contractor>();
            Contractors = new ListCollectionView(contractorList);
            Recruiters = new ListCollectionView(recruiterList);

        }


        readonly Subject<bool> changeUploadSettingsSubject = new Subject<bool>();

        public ExpressViewModel(FarmAppSettings farmApp, IMessageStream mediator, IEmployeeQuery employeeQuery, IContractorQuery contractorQuery)
        {
            this.farmApp = farmApp;
            this.mediator = mediator;
            this.employeeQuery = employeeQuery;
            this.contractorQuery = contractorQuery;

            this.appConfig = this.farmApp.LocalConfig;

            this.Title = "ID Express";
            expressList = new ObservableCollection<ExpressEmployeeCreatingVM>(); 
            this.Employees = new ListCollectionView(expressList);

            this.CreateCommand = new DelegateCommand(ExecuteCreate);
            this.CancelCommand = new DelegateCommand(ExecuteCancel);
            this.ChoosePrinterCommand = new DelegateCommand(ExecuteChoosePrinter);

            contractorList = new ObservableCollection<Contractor>();
            recruiterList = new ObservableCollection<Contractor>();
            Contractors = new ListCollectionView(contractorList);
            // Picking a contractor refreshes CreateCommand; each camera snap does the same through
            // snapHandler.
            Contractors.CurrentChanged += Contractors_CurrentChanged;
            Recruiters = new ListCollectionView(recruiterList);

            this.CameraVM = new EmployeeCameraViewModel();
            CameraVM.ShowStats = false;
            this.snapSubscription = CameraVM.PhotoTaken.Subscribe(this.snapHandler);
        }

        string message;
        public string Message
        {
            get => this.message;
            set { this.message = value; this.OnPropertyChanged(nameof(Message)); }
        }

        #endregion

        #region Exposed properties

        public ListCollectionView Contractors { get; set; }
        public ListCollectionView Recruiters { get; set; }
        /// <summary>
        /// True only when the recruiter option is on and at least one recruiter is loaded.
        /// DoRecruiter and raise both notify it, so it follows either change.
        /// </summary>
        public bool GotRecruiters
        {
            get => doRecruiter && recruiterList.Count > 0;
        }

        public ListCollectionView Employees { get; private set; }

        #endregion

        #region Fields

        #region Primary fields

        Guid creationGuid;
        int? employeeId;

        string firstName;
        string lastName;
        string knownAs;
        bool isActive;
        DateTime? dateOfBirth;
        bool doPassport;
        bool doRecruiter;

        string passportNumber;

        #endregion

        #region Derived fields

        #endregion
        #endregion

        #region Props

        public bool DoPassport
        {
            get => this.doPassport;
            set
            {
                this.doPassport = value;
                this.OnPropertyChanged(nameof(DoPassport));
                // Turning the option off clears the number so a hidden value is never sent. The
                // property is set, so PassportNumber raises a change here.
                if (value == false)
                    this.PassportNumber = null;
            }
        }

        public bool DoRecruiter
        {
            get => this.doRecruiter;
            set
            {
                this.doRecruiter = value;
                this.OnPropertyChanged(nameof(DoRecruiter));
                this.OnPropertyChanged(nameof(this.GotRecruiters));
            }
        }

        /// <summary>
        /// The setter raises nothing; Clear, its only writer, calls raise afterwards to publish the
        /// new value.
        /// </summary>
        public Guid CreationGuid { get { return this.creationGuid; } private set { this.creationGuid = value; } }

        /// <summary>
        /// The form always stands for a person not yet saved, so it never shows a number.
        /// </summary>
        public string IdDisplay
        {
            get
            {
                return "[new]";
            }
        }

        public int? EmployeeId
        {
            get
            {
                return this.employeeId;
            }
            set
            {
                this.employeeId = value;
                this.raise();
            }
        }
        

        public string FirstName
        {
            get
            {
                return this.firstName;
            }
            // Each name edit runs raise, which refreshes every form property and both commands.
            set
            {
                this.firstName = value;
                this.raise();
            }
        }

        public string LastName
        {
            get
            {
                return this.lastName;
            } 
            set
            {
                this.lastName = value;
                this.raise();
            }
        }

        public string KnownAs
        {
            get
            {
                return this.knownAs;
            }
            set
            {
                this.knownAs = value;
                this.raise();
            }
        }

        /// <summary>
        /// These setters raise nothing. Clear is the only writer, and its raise call publishes
        /// them.
        /// </summary>
        public bool IsActive { get => this.isActive; private set => isActive = value; }
        public DateTime? DateOfBirth { get => this.dateOfBirth; private set => this.dateOfBirth = value; }
        public string PassportNumber
        {
            get => this.passportNumber;
            set
            {
                this.passportNumber = value;
                this.raise();
            }
        }

        public IObservable<bool> UploadSettingsChanged => this.changeUploadSettingsSubject.AsObservable();

        public EmployeeCameraViewModel CameraVM { get; set; }
        #endregion

        #region RequirePhoto

        bool requirePhoto;
        public bool RequirePhoto
        {
            get => this.requirePhoto;
            set
            {
                this.requirePhoto = value;
                this.OnPropertyChanged(nameof(RequirePhoto));
            }
        }

        #endregion

        #region Commands

        public DelegateCommand ChoosePrinterCommand { get; private set; }
        /// <summary>
        /// Each press builds a new RegularPrinter under the name IDCardPrinter with the local
        /// config and logger, then awaits the printer choice.
        /// </summary>
        async void ExecuteChoosePrinter()
        {
            String name = "IDCardPrinter";
            RegularPrinter rp = new RegularPrinter(name, farmApp.LocalConfig, farmApp.Logger);

            await rp.ChoosePrinter();
        }

        public DelegateCommand CreateCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }

        bool isCreating;

        void ExecuteCancel()
        {
            this.Clear();
        }

        async void ExecuteCreate()
        {
            // This check runs before the isCreating guard and returns without touching it. The
            // hint stays for four seconds and then clears.
            if (RequirePhoto && CameraVM.PhotoBytes == null)
            {
                this.Message = "Please take a picture or untick the checkbox";
                await Task.Delay(4000);
                this.Message = null;
                return;
            }

            // Stops a second press from starting another creation while ReadInput or the send is
            // still pending.
            if (this.isCreating) return;
            this.isCreating = true;
            var root = await this.ReadInput();
            // ReadInput fails when a name is blank or no contractor is chosen. The flag is
            // released so the user can correct the form and press again.
            if (root.success != true) this.isCreating = false;
            if (root.success == true)
            {
                // The row appears at the top before the send, so it is visible at once. It is
                // taken out again below if the send fails.
                expressList.Insert(0, root.thisVm);
                // Print subscriptions are kept for the life of the page; one is disposed here only
                // when the creation event fails to send.
                var printSubscription = root.thisVm.Print.Subscribe(printIdCard);
                printSubscriptions.Add(printSubscription);

                this.Message = "Saving..";
                bool sent;
                try
                {
                    // A reply with Success false and a thrown exception are handled the same way.
                    sent = (await this.mediator.SendAsync(root.message)).Success;
                }
                catch
                {
                    sent = false;
                }
                // The failed row is rolled back completely: its print subscription, its list entry
                // and the busy flag. The form keeps its values so the user can retry.
                if (!sent)
                {
                    printSubscription.Dispose();
                    printSubscriptions.Remove(printSubscription);
                    expressList.Remove(root.thisVm);
                    this.isCreating = false;
                    this.Message = "Couldn't connect to the server";
                    await Task.Delay(2000);
                    this.Message = null;
                    return;
                }
                // Neither call is awaited. The row polls for its id on its own, and UploadPhoto in
                // turn waits for that id. faceBytes is only set when RequirePhoto is on, so photos
                // upload only in that case.
                root.thisVm.WaitForIdAsync(root.message); 
                if(root.faceBytes != null)
                {
                    root.thisVm.UploadPhoto(root.hdBytes, root.faceBytes);
                }
                // Clear draws a new CreationGuid, so the next creation carries a different key
                // from this one.
                this.Clear();
                this.isCreating = false;

                await Task.Delay(1000);
                this.Message = null;
            }
        }
        /// <summary>
        /// All three conditions must hold: both names must have text other than whitespace and a
        /// contractor must be selected. For example, first name "Ana" with last name " " gives
        /// false.
        /// </summary>
        bool CanSave()
        {
            return (!string.IsNullOrWhiteSpace(this.firstName)) &&
                   (!string.IsNullOrWhiteSpace(lastName)) &&
                   this.Contractors.CurrentItem != null;
        }

        #endregion

  

        /// <summary>
        /// The lists load first so that Clear's deselection applies to the fresh lists. raise then
        /// refreshes GotRecruiters against the new recruiter count.
        /// </summary>
        public async Task LoadAsync()
        {
            await this.LoadLists(true);
            this.Clear();
            this.raise();
        }

        /// <summary>
        /// Contractors and recruiters come from one query, split on IsRecruiter and sorted by
        /// ContractorName. Both lists are cleared only after the query returns, so a failed load
        /// keeps the entries already shown.
        /// </summary>
        async Task LoadLists(bool reload = true)
        {
            if (reload || allcontractors == null)
            {
                this.Message = "Loading contractors...";
                this.OnPropertyChanged(nameof(Message));

                try
                {
                    var allcontractors = await contractorQuery.GetAllAsync();
                    IOrderedEnumerable<Contractor> sorted =
                        allcontractors
                        .Where(a => a.IsRecruiter == false)
                        .OrderBy(a => a.ContractorName);
                    this.contractorList.Clear();
                    foreach (var contractor in sorted)
                    {
                        this.contractorList.Add(contractor);
                    }

                    IOrderedEnumerable<Contractor> sortedRecruiters =
                        allcontractors
                        .Where(a => a.IsRecruiter == true)
                        .OrderBy(a => a.ContractorName);
                    this.recruiterList.Clear();
                    foreach (var recruiter in sortedRecruiters)
                    {
                        this.recruiterList.Add(recruiter);
                    }
                }
                catch
                {
                    // The error shows for two seconds. Message is then cleared on both the success
                    // and the failure path.
                    this.Message = "Couldn't connect to the server";
                    this.OnPropertyChanged(nameof(Message));
                    await Task.Delay(2000);
                }
                this.Message = null;
                this.OnPropertyChanged(nameof(Message));
            }
        }

        /// <summary>
        /// Resets the form for a new person under a fresh CreationGuid and clears the selections
        /// and the camera photo. DoPassport, DoRecruiter and RequirePhoto keep their values between
        /// people.
        /// </summary>
        public void Clear()
        {
            this.CreationGuid = Guid.NewGuid();
            this.FirstName = "";
            this.LastName = "";
            this.KnownAs = "";
            this.IsActive = false;
            this.DateOfBirth = null;
            this.PassportNumber = null;
            this.Contractors.MoveCurrentTo(null);
            this.Recruiters.MoveCurrentTo(null);
            CameraVM.SetPhoto(null);
            this.raise();
        }

        /// <summary>
        /// Both commands are built without a can-execute check, so these refreshes leave them
        /// enabled. CanSave is enforced inside ReadInput instead.
        /// </summary>
        void raise()
        {
            this.OnPropertyChanged(nameof(CreationGuid));
            this.OnPropertyChanged(nameof(EmployeeId));
            this.OnPropertyChanged(nameof(FirstName));
            this.OnPropertyChanged(nameof(LastName));
            this.OnPropertyChanged(nameof(KnownAs));
            this.OnPropertyChanged(nameof(IsActive));
            this.OnPropertyChanged(nameof(DateOfBirth));
            this.OnPropertyChanged(nameof(PassportNumber));
            this.OnPropertyChanged(nameof(this.GotRecruiters));
            this.CreateCommand.RaiseCanExecuteChanged();
            this.CancelCommand.RaiseCanExecuteChanged();
        }

        private IDisposable snapSubscription;

        /// <summary>
        /// The bool from the camera is ignored; any snap just refreshes the create command.
        /// </summary>
        void snapHandler(bool mock)
        {
            CreateCommand.RaiseCanExecuteChanged();
        }


        /// <summary>
        /// Returns success plus everything ExecuteCreate needs: the event to send, the new row, and
        /// the HD and face photo bytes. On failure every other member is null.
        /// </summary>
        async Task<(bool success, ExpressEmployeeCreatedEvent message, ExpressEmployeeCreatingVM thisVm, byte[] hdBytes, byte[] faceBytes)> ReadInput()
        {
            if (CanSave() == false) return (false, null, null, null, null);

            var contractor = this.Contractors.CurrentItem as Contractor;

            // CurrentItem may be set to something that is not a Contractor, so the cast is checked
            // again after CanSave.
            if (contractor == null) return (false, null, null, null, null);

            var recruiter = this.doRecruiter ? this.Recruiters.CurrentItem as Contractor : null; // No value is null => null.

            var eeceMessage = new ExpressEmployeeCreatedEvent(
                this.CreationGuid,
                this.FirstName,
                this.LastName,
                this.KnownAs,
                contractor.Id,
                null,
                recruiter?.Id,
                10,
                this.PassportNumber);

            BitmapImage faceImage = null;
            byte[] hdBytes = null;
            byte[] faceBytes = null;
            // Photos are read only when RequirePhoto is on. Otherwise both byte arrays and the
            // image stay null, and ExecuteCreate skips the upload.
            if (this.RequirePhoto)
            {
                hdBytes = this.CameraVM.PhotoBytes;
                // No face detected in the snap leaves FaceBytes null; the face is then cut from the
                // HD photo, as the photo page does on save.
                faceBytes = this.CameraVM.FaceBytes ?? await ImageTool.GenerateFaceBytes(hdBytes);
                faceImage = ImageTool.MakeBitmap(faceBytes);
            }

            
            // The row gets the same CreationGuid as the event built above, and the face image made
            // from faceBytes, or null without a photo.
            ExpressEmployeeCreatingVM thisVm = new ExpressEmployeeCreatingVM(
                this.employeeQuery, this.mediator, 
                farmApp.Org,
                this.CreationGuid,
                this.FirstName, this.lastName, this.knownAs, 
                contractor.ContractorName, recruiter?.ContractorName,
                faceImage);

            return (true, eeceMessage, thisVm, hdBytes, faceBytes);
        }

        void Contractors_CurrentChanged(object sender, EventArgs e)
        {
            var contractorItem = this.Contractors.CurrentItem as Contractor;
            this.CreateCommand.RaiseCanExecuteChanged();
        }


        async void uploadSettingsChangedHandler(bool change)
        {
            appConfig.Set("badInternet", !change);
            await appConfig.Save();
            if (change)
                this.Message = "Upload of HD pictures allowed";
            else
                this.Message = "Upload of HD pictures prohibited";
            this.OnPropertyChanged(nameof(Message));
            await Task.Delay(2000);
            this.Message = null;
            this.OnPropertyChanged(nameof(Message));
        }

        /// <summary>
        /// Holds the print subscription of every row created here. Only the failed-send path in
        /// ExecuteCreate removes one.
        /// </summary>
        List<IDisposable> printSubscriptions = new List<IDisposable>();

        /// <summary>
        /// Builds a card from the row's fixed record. The contractor, recruiter, farm and employer
        /// text on it comes from cardPrintOptions, worked out from the local config, the row's
        /// names and the org name, not straight from the row.
        /// </summary>
        async void printIdCard(ExpressEmployeeCreatingVM eecvm)
        {
            var stableVm = eecvm.ToStableVM();

            // Implement "display strategy"
            var cardPrintOptions = EmployeeCardPrintOptionsVM.GetCardPrintOptions(
                farmApp.LocalConfig, 
                stableVm.ContractorName, stableVm.RecruiterName, farmApp.Org.Name);

            var vm = new EmployeeCardVM(
                (int)stableVm.EmployeeId,
                null,   // workerId
                stableVm.FirstName,
                stableVm.LastName,
                stableVm.KnownAs,
                cardPrintOptions.contractorName,
                cardPrintOptions.recruiterName,
                cardPrintOptions.farmName,
                stableVm.IdCardImage,
                stableVm.PassportNumber,
                cardPrintOptions.employerName,
                null);

            await IdCardTool.PrintBestFit(vm, this.farmApp, false);

        }


        /// <summary>
        /// Uses farmApp?.Org because its only caller, the parameterless constructor, never sets
        /// farmApp.
        /// </summary>
        ExpressEmployeeCreatingVM makeTestEmployee()=>
            new ExpressEmployeeCreatingVM(this.employeeQuery, this.mediator, farmApp?.Org, Guid.NewGuid(), "Singha", "Chang", "Beer", "Lion", "Jim");

        public override void OnNavigatedFrom()
        {
            base.OnNavigatedFrom();
        }

    }
}
