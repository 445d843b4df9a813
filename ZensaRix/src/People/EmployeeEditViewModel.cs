/*
 * Drives a WPF form for viewing and editing one employee record, with Prism commands for the
 * buttons and Rx subjects for everything that leaves the form. LoadAsync fills the lookup lists
 * and header fields from a summary. It then fetches the full record, the second-visa work summary
 * and the face photo in parallel, and checks targetLoadId after each await so that only the newest
 * load writes into the form. Edits are gathered back into an OrgEmployeeDto by ReadInput. Saving,
 * activating, deactivating, photo, visa-form and work-day actions are published on subjects and
 * carried out by subscribers. Most fields are plain auto-properties, so raise and raiseSummary
 * send their change notifications in bulk.
 */
using System.Reactive.Linq;
using Prism;
using Prism.Regions;
using Prism.Commands;
using System.Collections.ObjectModel;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

using Yummy.App;
using Yummy.Types;
using GalviVan.Employees;
using GalviVan.UI;

using Yummy.Employees;
using Yummy.Work;
using Yummy.Contractors;
using Yummy.Payroll;
using Yummy.Reporter;

using ZensaRix.Printing;
using ZensaRix.Utils;
using ZensaRix.People.Employees;

namespace ZensaRix.People;

/// <summary>
/// OnPropertyChanged and RaisePropertyChanged are used here but not declared here, so the base
/// class supplies the change notifications that every binding on this form depends on.
/// </summary>
public class EmployeeEditViewModel : NavigationViewModelBase
{
   /// <summary>
   /// employeeQuery and employeeImageQuery are both assigned from the same employeeClient in the
   /// main constructor, so one client serves record, farm, work-summary and face lookups.
   /// </summary>
   readonly IEmployeeQuery employeeQuery;
   readonly IPayslipQuery payslipQuery;
   readonly IEmployeeImageQuery employeeImageQuery;
   /// <summary>
   /// The mediator is never used directly here; it is only handed to the deductions, entitlements
   /// and worker ops child view models.
   /// </summary>
   readonly IMessageStream mediator;
   /// <summary>
   /// Used only by ExecuteValidateBSB.
   /// </summary>
   readonly BSBValidationQuery validationQuery;
   /// <summary>
   /// Supplies the user's permissions, the local printer configuration, the organisation name and
   /// the logger.
   /// </summary>
   readonly FarmAppSettings farmApp;

   #region Notifying properties

   /// <summary>
   /// True from the start of LoadAsync until the full record has been applied, or until the load
   /// gives up.
   /// </summary>
   bool isLoading;

   public bool IsLoading
   {
      get => isLoading;
      set
      {
         isLoading = value;
         OnPropertyChanged(nameof(IsLoading));
      }
   }

   /// <summary>
   /// Set once by each constructor. The XAML constructor grants it outright; the main constructor
   /// reads the "people.modify" permission. It is not checked again afterwards.
   /// </summary>
   bool modifyPermitted;
   public bool ModifyPermitted
   {
      get => modifyPermitted;
      set
      {
         modifyPermitted = value;
         OnPropertyChanged(nameof(ModifyPermitted));
      }
   }

   /// <summary>
   /// Set the same way as ModifyPermitted, from the "people.payroll" permission.
   /// </summary>
   bool payrollPermitted;
   public bool PayrollPermitted
   {
      get => payrollPermitted;
      set
      {
         payrollPermitted = value;
         OnPropertyChanged(nameof(PayrollPermitted));
      }
   }

   /// <summary>
   /// Set by ShowChangeContractorCommand. Cleared by a switch, by a cancel and by every LoadAsync.
   /// </summary>
   bool isEditingContractor;
   public bool IsEditingContractor
   {
      get => isEditingContractor;
      set
      {
         isEditingContractor = value;
         OnPropertyChanged(nameof(IsEditingContractor));
      }
   }

   /// <summary>
   /// Bitmap passed to the printed ID card. LoadAsync sets it from the face photo together with
   /// Image, then freezes it.
   /// </summary>
   BitmapImage? idCardImage;

   /// <summary>
   /// Used only to turn the record's MainJob id into MainJobName and MainJobDivision. LoadAsync
   /// rebuilds it.
   /// </summary>
   ObservableCollection<TimesheetActivity> allActivities;

   /// <summary>
   /// rotate 90 degrees left to print on the card
   /// </summary>
   public bool RotateID { get; set; }

   /// <summary>
   /// margin to top of ID card of the un-rotated image 
   /// </summary>
   public string? IDMarginText { get; set; }

   /// <summary>
   /// this image can be updated without regenerating the ID card.
   /// </summary>

   public BitmapImage? Image { get; set; }

   public EmployeeImagePickerVM ImagePicker { get; set; }
   public EmployeeSummary? summary { get; private set; }

   /// <summary>
   /// A plain auto-property; LoadAsync raises its notification by hand around the photo fetch.
   /// </summary>
   public bool ImageLoading { get; set; } = false;
   /// <summary>
   /// False when EmployeeId is null or 0, and true for any positive id. CanPrint depends on it.
   /// </summary>
   public bool GotSomeone
   {
      get
      {
         return EmployeeId is > 0;
      }
   }

   string? message;
   public string? Message
   {
      get => message;
      set
      {
         message = value;
         OnPropertyChanged(nameof(Message));
      }
   }

   /// <summary>
   /// Comes from the full record. When it is null, ID printing skips the worker-farm lookup and the
   /// hard card uses the portrait style.
   /// </summary>
   public long? WorkerId { get; private set; }

   /// <summary>
   /// Returns null when there is no WorkerId, and otherwise the code that
   /// EmployeeSummary.GetWorkerCode derives from the id. Its notification is raised only in
   /// raise().
   /// </summary>
   public string? WorkerCode
   {
      get
      {
         if (!WorkerId.HasValue)
            return null;
         else
            return EmployeeSummary.GetWorkerCode(WorkerId.Value);
      }
   }

   /// <summary>
   /// Set from the summary at the start of LoadAsync, before the full record arrives, so header
   /// bindings and the &gt; 0 command checks see it early.
   /// </summary>
   public int? EmployeeId { get; private set; }

   /// <summary>
   /// Refilled by LoadAsync with only the tags whose EmployeeId matches the loaded employee.
   /// </summary>
   public ObservableCollection<TagNumber> TagNumbers { get; private set; } = [];

   /// <summary>
   /// The collection's own change events do not notify these two counts, so raise() raises them
   /// explicitly.
   /// </summary>
   public bool ManyTagNumbers => TagNumbers.Count > 1;

   public bool AnyTagNumbers => TagNumbers.Count > 0;

   public string? PersonTitle { get; set; }
   public string? FirstName { get; set; }
   public string? LastName { get; set; }
   public string? KnownAs { get; set; }

   /// <summary>
   /// Computed only in LoadAsync from the loaded DateOfBirth; editing DateOfBirth afterwards does
   /// not recompute it.
   /// </summary>
   public int? Age { get; set; }

   public string? Nationality { get; set; }

   DateTime? dateOfBirth;
   /// <summary>
   /// Raising IsDOBValid and the save command's can-execute here lets an out-of-range date disable
   /// Save as soon as it is typed.
   /// </summary>
   public DateTime? DateOfBirth
   {
      get => dateOfBirth;
      set
      {
         dateOfBirth = value;
         OnPropertyChanged(nameof(DateOfBirth));
         OnPropertyChanged(nameof(IsDOBValid));
         SaveCommand.RaiseCanExecuteChanged();
      }
   }

   public string? Gender { get; set; }

   /// <summary>
   /// Holds the non-recruiter contractors, sorted by name; recruiterList holds the recruiters, also
   /// sorted by name.
   /// </summary>
   ObservableCollection<Contractor> contractorList;
   /// <summary>
   /// The contractor the employee is currently assigned to, looked up from the full contractor
   /// list. It changes only on load, on a confirmed switch and on Clear, so it can differ from the
   /// item selected in ContractorsCV.
   /// </summary>
   Contractor? currentContractor;
   ObservableCollection<Contractor> recruiterList;

   public ListCollectionView ContractorsCV { get; private set; }
   // only one of the two below may be set
   public ListCollectionView RecruitersCV { get; private set; }

   /// <summary>
   /// Looked up from the full contractor list by the summary's RecruiterId and combined with
   /// currentContractor to build EmployerName and the card text.
   /// </summary>
   Contractor? currentRecruiter { get; set; }

   /// <summary>
   /// Built by EmployeeSummary.GetEmployerName from the contractor and recruiter names; recomputed
   /// on load and after a contractor switch.
   /// </summary>
   public string? EmployerName { get; set; }

   /// <summary>
   /// Follows currentContractor rather than the combobox selection, so it changes only after a
   /// switch is confirmed.
   /// </summary>
   public string? ContractorName => currentContractor?.ContractorName;

   public bool IsActive { get; set; }
   public string? AccessCard { get; private set; }
   public string? Mobile { get; set; }
   public string? Email { get; set; }

   public string? AddrStreet { get; set; }
   public string? AddrSuburb { get; set; }
   public string? AddrState { get; set; }
   public string? AddrPostcode { get; set; }
   public string? AddrCountry { get; set; }

   /// <summary>
   /// Refilled by LoadAsync. The record's EmploymentBasis id picks the current item of
   /// EmploymentBasisCV, and ReadInput reads the id back.
   /// </summary>
   public ObservableCollection<EmploymentBasis> employmentBases { get; private set; }
   public ListCollectionView EmploymentBasisCV { get; private set; }

   /// <summary>
   /// Built once from ClassificationLevel.GetStandardList in the main constructor; LoadAsync never
   /// clears or refills it.
   /// </summary>
   public ObservableCollection<ClassificationLevel> classificationLevels { get; private set; }
   public ListCollectionView ClassificationLevelCV { get; private set; }

   public decimal? PayRate { get; set; }

   // if >0, each day must match exactly this number of hours 
   public decimal? HoursPerWeek { get; set; }

   public bool PieceRateEnabled { get; set; }
   public bool ToilEnabled { get; set; }

   public bool FlexEnabled { get; set; }

   /// <summary>
   /// MainJobName, MainJobDivision, Activities and ActivityLock have private setters; they are
   /// loaded from the record and written back unchanged by ReadInput.
   /// </summary>
   public string? MainJobName { get; private set; }
   public string? MainJobDivision { get; private set; }
   /// <summary>
   /// Kept so that ReadInput returns the record's main job id even though the form shows only the
   /// name and division.
   /// </summary>
   int? mainJobId;
   public string? Activities { get; private set; }
   public bool ActivityLock { get; private set; }

   public bool OvertimeAllowed { get; set; }

   public string? PayrollId { get; set; }
   public decimal? TFN { get; set; }

   /// <summary>
   /// Refilled by LoadAsync. TaxTypesCV's current item decides both the saved TaxType and
   /// IsWorkingHolidayVisa.
   /// </summary>
   public ObservableCollection<TaxTableType> taxTypes { get; private set; }
   public ListCollectionView TaxTypesCV { get; private set; }

   public string? PassportNumber { get; set; }
   public string? DriversLicense { get; set; }

   /// <summary>
   /// Expiry of working holiday or student
   /// </summary>
   DateTime? visaExpiry;
   /// <summary>
   /// Raises IsVisaExpiryDateValid and the save command's can-execute, so an out-of-range expiry
   /// disables Save at once.
   /// </summary>
   public DateTime? VisaExpiry
   {
      get => visaExpiry;
      set
      {
         visaExpiry = value;
         OnPropertyChanged(nameof(VisaExpiry));
         OnPropertyChanged(nameof(IsVisaExpiryDateValid));
         SaveCommand.RaiseCanExecuteChanged();
      }
   }

   /// <summary>
   /// True only when the selected tax table's TaxType equals TaxTableType.WorkingHolidayMaker. With
   /// no selection the comparison is against null, which gives false.
   /// </summary>
   public bool IsWorkingHolidayVisa => (TaxTypesCV.CurrentItem as TaxTableType)?.TaxType == TaxTableType.WorkingHolidayMaker;

   public string? BankName { get; set; }

   public string? AccountName { get; set; }

   string? bsb;
   /// <summary>
   /// Clearing BSBValid and BSBState whenever the number changes stops the result of an earlier
   /// check from showing next to a different BSB.
   /// </summary>
   public string? BSB
   {
      get => bsb;
      set
      {
         bsb = value;
         BSBValid = null;
         BSBState = null;
         OnPropertyChanged(nameof(BSB));
      }
   }

   /// <summary>
   /// Three states: null means not checked, or the service could not be reached; true means the
   /// service returned anything other than "Invalid"; false means it returned "Invalid".
   /// </summary>
   bool? bsbValid;

   public bool? BSBValid
   {
      get => bsbValid;
      set
      {
         bsbValid = value;
         OnPropertyChanged(nameof(BSBValid));
      }
   }

   /// <summary>
   /// Holds the text returned by the validation service, or "Unavailable" when the call throws.
   /// </summary>
   string? bsbState;

   public string? BSBState
   {
      get => bsbState;
      set
      {
         bsbState = value;
         OnPropertyChanged(nameof(BSBState));
      }
   }
   public string? AccountNumber { get; set; }
   public string? FundName { get; set; }
   public string? USI { get; set; }
   public string? MemberNumber { get; set; }

   public string? Notes { get; set; }

   /// <summary>
   /// The audit fields and the start, last-worked and cessation dates are loaded from the record
   /// and passed back as they are by ReadInput, except that ReadInput stamps a new modified time.
   /// </summary>
   public DateTimeOffset? CreatedAt { get; private set; }
   public string? Creator { get; private set; }
   public DateTimeOffset? ModifiedAt { get; private set; }
   public string? Modifier { get; private set; }

   public DateTime? StartDate { get; private set; }

   public DateTime? LastWorked { get; private set; }

   public DateTime? CessationDate { get; private set; }

   /// <summary>
   /// Subtracts LastWorked from today's date. An interval of 0 days gives "Today", 1 gives
   /// "Yesterday", and 5 gives "5 days ago". When LastWorked is null the result is "N/A".
   /// </summary>
   public string? LastWorkedInterpretation
   {
      get
      {
         if (!LastWorked.HasValue)
            return "N/A";
         else
         {
            var interval = DateTime.Now.Date - LastWorked.Value;
            switch (interval.TotalDays)
            {
               case 0:
                  return "Today";
               case 1:
                  return "Yesterday";
               default:
                  return $"{interval.TotalDays} days ago";
            }
         }
      }
   }

   /// <summary>
   /// Comes from the second-visa work summary. It stays null until that fetch completes, and stays
   /// null if the fetch fails.
   /// </summary>
   public int? DaysWorked { get; private set; }

   // because 100 might not come out in a combobox 
   public int? PayslipCount { get; private set; }

   /// <summary>
   /// this is used for tabs etc 
   /// </summary>
   public string? EntityTitle { get; private set; }

   /// <summary>
   /// Fixed once, when the view model is built, at today minus 100 years. Both bounds are
   /// exclusive, so a birth date equal to today, or exactly 100 years back, is invalid; a null date
   /// is valid.
   /// </summary>
   readonly DateTime minDob = DateTime.Today.AddYears(-100);
   public bool IsDOBValid => DateOfBirth is null || (DateOfBirth > minDob && DateOfBirth < DateTime.Today);

   /// <summary>
   /// The visa expiry must lie strictly between the first of January 2000 and 50 years after the
   /// view model was built; a null expiry is valid.
   /// </summary>
   readonly DateTime minVisaExpiry = new DateTime(2000, 1, 1);
   readonly DateTime maxVisaExpiry = DateTime.Today.AddYears(50);

   public bool IsVisaExpiryDateValid => VisaExpiry is null || (VisaExpiry > minVisaExpiry && VisaExpiry < maxVisaExpiry);

   /// <summary>
   /// Hooked to TaxTypesCV.CurrentChanged in the main constructor, because IsWorkingHolidayVisa is
   /// computed and has no setter of its own to raise it.
   /// </summary>
   void TaxTypesCV_CurrentChanged(object? sender, EventArgs e)
   {
      OnPropertyChanged(nameof(IsWorkingHolidayVisa));
   }

   /// <summary>
   /// Set by ShowRelatedCommand. While it is true, every LoadAsync also reloads DeductionsVM for
   /// the new employee.
   /// </summary>
   bool showDeductions;
   public bool ShowDeductions
   {
      get => showDeductions;
      set
      {
         showDeductions = value;
         RaisePropertyChanged("ShowDeductions");
      }
   }

   /// <summary>
   /// Built in the main constructor. EntitlementsVM is the same type, created with entitlements:
   /// true.
   /// </summary>
   public EmployeeDeductionsVM DeductionsVM { get; private set; }

   bool showEntitlements;
   public bool ShowEntitlements
   {
      get => showEntitlements;
      set
      {
         showEntitlements = value;
         RaisePropertyChanged("ShowEntitlements");
      }
   }

   public EmployeeDeductionsVM EntitlementsVM { get; private set; }

   /// <summary>
   /// Set by ShowRelatedCommand. While it is true, LoadAsync reloads WorkerOpsVM with the fetched
   /// record.
   /// </summary>
   bool showWorkerOps;
   public bool ShowWorkerOps
   {
      get => showWorkerOps;
      set
      {
         showWorkerOps = value;
         RaisePropertyChanged("ShowWorkerOps");
      }
   }

   /// <summary>
   /// ShowRelatedCommand loads it from the current edits through ToEmployee, while LoadAsync loads
   /// it from the fetched record.
   /// </summary>
   public WorkerOpsViewModel WorkerOpsVM { get; private set; }

   #endregion Notifying properties

   #region events
   /// <summary>
   /// Every ShowMessage and ShowError call publishes here; isInfo is true for messages and false
   /// for errors.
   /// </summary>
   Subject<(string message, bool isInfo)> messageSubject = new Subject<(string message, bool isInfo)>();
   public IObservable<(string message, bool isInfo)> MessageAnnounced => messageSubject.AsObservable();
   /// <summary>
   /// Both subjects carry only the employee id. This view model just flips IsActive locally, and
   /// any change to the stored record is left to the subscribers.
   /// </summary>
   Subject<int> deactivatedSubject = new Subject<int>();
   public IObservable<int> EmployeeDeactivated => deactivatedSubject.AsObservable();
   Subject<int> activatedSubject = new Subject<int>();
   public IObservable<int> EmployeeActivated => activatedSubject.AsObservable();
   /// <summary>
   /// Carries the DTO built by ReadInput. Nothing is persisted inside this class.
   /// </summary>
   Subject<OrgEmployeeDto> savedSubject = new Subject<OrgEmployeeDto>();
   public IObservable<OrgEmployeeDto> EmployeeSaved => savedSubject.AsObservable();
   /// <summary>
   /// Published by RequestSaveSecondVisaFormCommand with the current EmployeeId.
   /// </summary>
   Subject<(int employeeId, bool pregnant, bool cotton)> secondVisaFormRequested = new Subject<(int employeeId, bool pregnant, bool cotton)>();

   public IObservable<(int employeeId, bool pregnant, bool cotton)> SecondVisaFormRequested { get => secondVisaFormRequested.AsObservable(); }
   /// <summary>
   /// Published by GenerateWorkDaysCommand with the current EmployeeId.
   /// </summary>
   Subject<int> generateWorkDaysRequested = new Subject<int>();
   public IObservable<int> GenerateWorkDaysRequested => generateWorkDaysRequested.AsObservable();

   /// <summary>
   /// Published by ChangePhotoCommand. The photo itself is fetched only by LoadAsync.
   /// </summary>
   Subject<int> photoRequested = new Subject<int>();
   public IObservable<int> PhotoRequested => photoRequested.AsObservable();

   #endregion events

   #region Commands For View
   /// <summary>
   /// Save is enabled only while CanSave holds. The DateOfBirth and VisaExpiry setters, and
   /// raise(), ask the command to query it again.
   /// </summary>
   public DelegateCommand SaveCommand { get; private set; }
   public DelegateCommand DeactivateCommand { get; private set; }
   public DelegateCommand ActivateCommand { get; private set; }
   public DelegateCommand PrintIdCommand { get; private set; }
   public DelegateCommand PrintHardIdCommand { get; private set; }
   public DelegateCommand ChangePhotoCommand { get; private set; }
   public DelegateCommand ChoosePrinterCommand { get; private set; }
   public DelegateCommand ShowChangeContractorCommand { get; private set; }
   public DelegateCommand CancelChangeContractorCommand { get; private set; }
   public DelegateCommand JustSwitchContractorCommand { get; private set; }
   public DelegateCommand ValidateBSBCommand { get; private set; }

   public DelegateCommand GenerateWorkDaysCommand { get; private set; }

   /// <summary>
   /// The string parameter comes from the view and is parsed as a bool that means pregnant.
   /// </summary>
   public DelegateCommand<string> RequestSaveSecondVisaFormCommand { get; private set; }

   /// <summary>
   /// Accepts "deductions", "entitlements" or "worker ops" as its parameter.
   /// </summary>
   public DelegateCommand<string> ShowRelatedCommand { get; private set; }

   /// <summary>
   /// signal that we are ready to save
   /// </summary>
   void ExecuteSave()
   {
      var ee = ReadInput();
      // The subscriber makes a summary of the saved record, and a summary needs a contractor.
      if (ee.ContractorId is null)
      {
         ShowError("Choose the contractor first");
         return;
      }
      // Publishing is the whole effect; the form keeps its values, and the subscriber decides what
      // happens after the save.
      savedSubject.OnNext(ee);
   }

   /// <summary>
   /// Publishes first and then updates the flag. IsActive is a plain auto-property, so its
   /// notification is raised by hand.
   /// </summary>
   void ExecuteDeactivate()
   {
      if (EmployeeId is > 0)
      {
         deactivatedSubject.OnNext(EmployeeId.Value);
         IsActive = false;
         OnPropertyChanged(nameof(IsActive));
      }
   }

   /// <summary>
   /// Queried again in raise(), so it turns true once a loaded employee id is in place.
   /// </summary>
   bool CanDeactivate()
   {
      return EmployeeId is > 0;
   }

   /// <summary>
   /// Depends only on the two date checks; missing names or other fields do not disable Save.
   /// </summary>
   bool CanSave()
   {
      return IsDOBValid && IsVisaExpiryDateValid;
   }

   void ExecuteActivate()
   {
      if (EmployeeId is > 0)
      {
         activatedSubject.OnNext(EmployeeId.Value);
         IsActive = true;
         OnPropertyChanged(nameof(IsActive));
      }
   }

   bool CanActivate()
   {
      return EmployeeId is > 0;
   }

   /// <summary>
   /// Gets the card text from EmployeeCardPrintOptionsVM using the local config, the contractor and
   /// recruiter names and the organisation name. It fetches the worker's farms when there is a
   /// worker, builds the card from the current fields and idCardImage, and passes RotateID to
   /// PrintBestFit.
   /// </summary>
   async void ExecutePrintId()
   {
      if (EmployeeId is > 0)
      {
         // if IDBackSrc returns empty, the card will simply not get a back, 
         // but it's probably unwanted
         var cpo = EmployeeCardPrintOptionsVM.GetCardPrintOptions(farmApp.LocalConfig, currentContractor?.ContractorName, currentRecruiter?.ContractorName, farmApp.Org.Name);
         // Null when there is no worker, so the card is built without any farms.
         var workerFarms = (WorkerId.HasValue) ?
            (await employeeQuery.GetWorkerFarms(WorkerId.Value)).ToList() : null;

         var ecvm = new EmployeeCardVM(EmployeeId.Value,
                                       WorkerId, FirstName, LastName, KnownAs,
                                       cpo.contractorName, cpo.recruiterName,
                                       cpo.farmName, idCardImage, PassportNumber,
                                       cpo.employerName, workerFarms
         );


         await IdCardTool.PrintBestFit(ecvm, farmApp, RotateID);
      }
   }

   /// <summary>
   /// Builds the same card as ExecutePrintId but prints a fixed hard style: HardPassport when there
   /// is a WorkerId and HardPortrait when there is not, always without rotation.
   /// </summary>
   async void ExecutePrintHardId()
   {
      if (EmployeeId is > 0)
      {
         // if IDBackSrc returns empty, the card will simply not get a back, 
         // but it's probably unwanted
         var cpo = EmployeeCardPrintOptionsVM.GetCardPrintOptions(farmApp.LocalConfig, currentContractor?.ContractorName, currentRecruiter?.ContractorName, farmApp.Org.Name);
         var workerFarms = (WorkerId.HasValue) ?
            (await employeeQuery.GetWorkerFarms(WorkerId.Value)).ToList() : null;

         var ecvm = new EmployeeCardVM(EmployeeId.Value,
                                       WorkerId, FirstName, LastName, KnownAs,
                                       cpo.contractorName, cpo.recruiterName,
                                       cpo.farmName, idCardImage, PassportNumber,
                                       cpo.employerName, workerFarms
         );

         if (WorkerId.HasValue)
            await IdCardTool.Print(ecvm, IdCardStyle.HardPassport, farmApp, false);
         else
            await IdCardTool.Print(ecvm, IdCardStyle.HardPortrait, farmApp, false);
      }
   }

   /// <summary>
   /// Shared by both print commands; raise() asks them to query it again after each load or Clear.
   /// </summary>
   bool CanPrint()
   {
      return GotSomeone;
   }

   /// <summary>
   /// send a message to myself to pick up the image from rfid
   /// </summary>
   async void ExecuteChangePhoto()
   {
      // Does nothing without an employee id. Otherwise it only publishes the id, and a subscriber
      // is expected to obtain the photo.
      if (!EmployeeId.HasValue)
         return;

      photoRequested.OnNext(EmployeeId.Value);
   }

   async void ExecuteChoosePrinter()
   {
      // The printer helper is keyed by the name "IDCardPrinter" and given the local config and
      // logger; the choice itself happens inside ChoosePrinter.
      var rp = new RegularPrinter("IDCardPrinter", farmApp.LocalConfig, farmApp.Logger);
      await rp.ChoosePrinter();
   }

   void ExecuteShowChangeContractor()
   {
      // Only shows the contractor picker; currentContractor and the selection are not changed.
      IsEditingContractor = true;
   }

   /// <summary>
   /// this applies the chosen contractor to the contractor listed
   /// but not to anything else in the employee.
   /// once some other things are done (eg, changing agreements), the information is saved
   /// </summary>
   async void ExecuteJustSwitchContractor()
   {
      // Reads the picker's selection. It is null when nothing is selected, which is reported as an
      // error.
      var contractor = ContractorsCV.CurrentItem as Contractor;
      if (contractor == null)
      {
         ShowError("Choose the contractor first");
         return;
      }

      // Compared by Id. When currentContractor is null, any selection is accepted.
      if (currentContractor?.Id == contractor.Id)
      {
         ShowError("You've chosen the same contractor!");
         return;
      }
      currentContractor = contractor;
      EmployerName = EmployeeSummary.GetEmployerName(currentContractor?.ContractorName, currentRecruiter?.ContractorName);
      IsEditingContractor = false;
      OnPropertyChanged(nameof(IsEditingContractor));
      // raiseSummary refreshes ContractorName and EmployerName, which both follow
      // currentContractor.
      raiseSummary();
      ShowMessage("Press save to apply changes");

   }

   /// <summary>
   /// Closes the picker and leaves currentContractor unchanged.
   /// </summary>
   void ExecuteCancelChangeContractor()
   {
      IsEditingContractor = false;
      OnPropertyChanged(nameof(IsEditingContractor));
   }

   /// <summary>
   /// An empty or null BSB resets both states without calling the service.
   /// </summary>
   async void ExecuteValidateBSB()
   {
      if (string.IsNullOrEmpty(BSB))
      {
         BSBState = null;
         BSBValid = null;
         return;
      }

      try
      {
         // The result is assigned to BSBState directly, so the reset in the BSB setter does not
         // run here.
         this.BSBState = await validationQuery.ValidateBSB(BSB);
         BSBValid = BSBState != "Invalid";
      }
      catch
      {
         // Any exception from the service is shown as "Unavailable" with BSBValid left null, not
         // false, so the number is not marked invalid.
         BSBState = "Unavailable";
         BSBValid = null;
      }
   }

   void ExecuteGenerateWorkDays()
   {
      // Precondition: an employee is loaded. Reading Value of a null EmployeeId throws
      // InvalidOperationException.
      generateWorkDaysRequested.OnNext(EmployeeId!.Value);
   }

   void ExecuteSaveSecondVisaForm(string param)
   {
      // bool.Parse accepts "True" or "False" in any letter case and throws FormatException for
      // other text; cotton is always false from this command.
      bool pregnant = bool.Parse(param);
      bool cotton = false;
      secondVisaFormRequested.OnNext((EmployeeId!.Value, pregnant, cotton));
   }

   /// <summary>
   /// The comparisons are exact and case-sensitive, so any other parameter does nothing. Each flag
   /// is set before its load so the panel shows at once; later LoadAsync calls reload only the
   /// panels whose flags are set.
   /// </summary>
   async void ExecuteShowRelated(string related)
   {
      if (!EmployeeId.HasValue)
         return;

      if (related == "deductions")
      {
         ShowDeductions = true;
         await DeductionsVM.Load(EmployeeId.Value);
      }

      if (related == "entitlements")
      {
         ShowEntitlements = true;
         await EntitlementsVM.Load(EmployeeId.Value);
      }

      if (related == "worker ops")
      {
         ShowWorkerOps = true;
         // Receives the form's current, possibly unsaved, values through ToEmployee rather than
         // the stored record.
         await WorkerOpsVM.Load(ToEmployee());
      }
   }

   #endregion

   /// <summary>
   /// For the XAML designer only. Both permissions are granted and the lists are empty, but the
   /// commands, collection views and child view models stay null.
   /// </summary>
   public EmployeeEditViewModel() // for XAML 
   {
      ModifyPermitted = true;
      PayrollPermitted = true;
      allActivities = [];
      contractorList = [];
      recruiterList = [];
      taxTypes = [];
   }

   public EmployeeEditViewModel(FarmAppSettings farmApp,
                                IEmployeeClient employeeClient,
                                IPayslipQuery payslipQuery,
                                IMessageStream mediator,
                                BSBValidationQuery validationQuery,
                                bool isSuperUser)
   {
      this.farmApp = farmApp;
      // One client is stored under both the record-query and the image-query interfaces.
      this.employeeQuery = employeeClient;
      this.employeeImageQuery = employeeClient;
      this.payslipQuery = payslipQuery;
      this.mediator = mediator;
      this.validationQuery = validationQuery;

      // Permissions are read once here and are not refreshed when a different employee is loaded.
      ModifyPermitted = farmApp.YummyUser.HasPermission("people.modify");
      PayrollPermitted = farmApp.YummyUser.HasPermission("people.payroll");

      // Only Save, Deactivate, Activate and the two print commands have can-execute checks; every
      // other command is always enabled.
      SaveCommand = new DelegateCommand(ExecuteSave, CanSave);
      DeactivateCommand = new DelegateCommand(ExecuteDeactivate, CanDeactivate);
      ActivateCommand = new DelegateCommand(ExecuteActivate, CanActivate);
      PrintIdCommand = new DelegateCommand(ExecutePrintId, CanPrint);
      PrintHardIdCommand = new DelegateCommand(ExecutePrintHardId, CanPrint);
      ChangePhotoCommand = new DelegateCommand(ExecuteChangePhoto);
      ChoosePrinterCommand = new DelegateCommand(ExecuteChoosePrinter);
      ShowChangeContractorCommand = new DelegateCommand(ExecuteShowChangeContractor);
      CancelChangeContractorCommand = new DelegateCommand(ExecuteCancelChangeContractor);
      JustSwitchContractorCommand = new DelegateCommand(ExecuteJustSwitchContractor);
      ValidateBSBCommand = new DelegateCommand(ExecuteValidateBSB);
      GenerateWorkDaysCommand = new DelegateCommand(ExecuteGenerateWorkDays);
      RequestSaveSecondVisaFormCommand = new DelegateCommand<string>(ExecuteSaveSecondVisaForm);
      ShowRelatedCommand = new DelegateCommand<string>(ExecuteShowRelated);
      #region initialise
      RotateID = false;

      // The collections are created once and wrapped in ListCollectionViews. LoadAsync clears and
      // refills these same instances, so the views and their bindings stay attached.
      allActivities = new ObservableCollection<TimesheetActivity>();
      contractorList = new ObservableCollection<Contractor>();
      ContractorsCV = new ListCollectionView(contractorList);

      recruiterList = new ObservableCollection<Contractor>();
      RecruitersCV = new ListCollectionView(recruiterList);

      employmentBases = new ObservableCollection<EmploymentBasis>();
      EmploymentBasisCV = new ListCollectionView(employmentBases);

      // Classification levels come from the standard list here and are never replaced by
      // LoadAsync.
      classificationLevels = new ObservableCollection<ClassificationLevel>(ClassificationLevel.GetStandardList());
      ClassificationLevelCV = new ListCollectionView(classificationLevels);

      taxTypes = new ObservableCollection<TaxTableType>();
      TaxTypesCV = new ListCollectionView(taxTypes);
      TaxTypesCV.CurrentChanged += TaxTypesCV_CurrentChanged;

      // Deductions and entitlements use the same view model type; the entitlements flag is the
      // only difference.
      DeductionsVM = new EmployeeDeductionsVM(employeeQuery, payslipQuery, mediator);
      EntitlementsVM = new EmployeeDeductionsVM(employeeQuery, payslipQuery, mediator, entitlements: true);

      WorkerOpsVM = new WorkerOpsViewModel(mediator, employeeQuery, farmApp);
      #endregion initialise
   }

   #region load
   /// <summary>
   /// Guards the blocks that rebuild the lists and write the record's fields into the form.
   /// </summary>
   object loadLock = new object();
   /// <summary>
   /// this is the current loading ID.
   /// if we start loading a different employee, this id will be different
   /// and we will finish loading without updating this vm
   /// </summary>
   int targetLoadId = -1;

   /// <summary>
   /// the follow form can give us contractors in two lists
   /// </summary>
   public async Task<bool> LoadAsync(EmployeeSummary es,
                                     IEnumerable<Contractor> contractors,
                                     IEnumerable<EmploymentBasis> employmentBasisList,
                                     IEnumerable<TaxTableType> taxTypesList,
                                     IEnumerable<TimesheetActivity> activityList,
                                     IEnumerable<TagNumber> tagList
      )
   {
      // Set before the first await. If a load for employee 5 is still waiting on its record when a
      // load for employee 7 starts, the value becomes 7, and the first load sees 5 != 7 when it
      // resumes and returns false without touching the form.
      this.targetLoadId = es.EmployeeId;
      IsEditingContractor = false;
      IsLoading = true;
      lock (loadLock) // this isn't really needed here since these lists are set this way only, and they're not shared
      {
         // Clears every list and child panel before refilling, so nothing from the previous
         // employee remains in a combobox or panel.
         contractorList.Clear();
         recruiterList.Clear();
         employmentBases.Clear();
         taxTypes.Clear();
         allActivities.Clear();
         DeductionsVM.Clear();
         EntitlementsVM.Clear();
         WorkerOpsVM.Clear();

         // The one contractor input is split by IsRecruiter into the contractor and recruiter
         // lists, each sorted by ContractorName.
         foreach (var c in contractors
            .Where(a => !a.IsRecruiter)
            .OrderBy(b => b.ContractorName))
         {
            contractorList.Add(c);
         }

         foreach (var r in contractors
            .Where(a => a.IsRecruiter)
            .OrderBy(b => b.ContractorName))
         {
            recruiterList.Add(r);
         }

         foreach (var ee in employmentBasisList)
         {
            employmentBases.Add(ee);
         }

         foreach (var tt in taxTypesList)
         {
            taxTypes.Add(tt);
         }

         foreach (var act in activityList)
         {
            allActivities.Add(act);
         }

         EmployeeId = es.EmployeeId;
         FirstName = es.FirstName;
         LastName = es.LastName;
         KnownAs = es.KnownAs;
         EntityTitle = es.DisplayName;

         // currentContractor is searched in the full input, but the selection is searched only
         // among non-recruiters. When the employee's contractor is missing from contractorList,
         // MoveCurrentTo(null) leaves nothing selected.
         currentContractor = contractors.Where(a => a.Id == es.ContractorId).FirstOrDefault();

         var sfo = contractorList.Where(a => a.Id == es.ContractorId).FirstOrDefault();

         ContractorsCV.MoveCurrentTo(sfo);

         currentRecruiter = contractors.Where(a => a.Id == es.RecruiterId).FirstOrDefault();
         var recruiter = recruiterList.Where(a => a.Id == es.RecruiterId).FirstOrDefault();
         RecruitersCV.MoveCurrentTo(recruiter);

         EmployerName = EmployeeSummary.GetEmployerName(currentContractor?.ContractorName, currentRecruiter?.ContractorName);

         IsActive = es.IsActive;

         // The streams behind the previous bitmaps are disposed and both references cleared, so
         // the previous person's photo is not shown while the new one loads.
         if (Image is not null)
         {
            Image.StreamSource.Dispose();
            Image = null;
         }

         if (idCardImage is not null)
         {
            idCardImage.StreamSource.Dispose();
            idCardImage = null;
         }

         // Pushes the header fields from the summary straight away, before the full record
         // arrives.
         raiseSummary();
         OnPropertyChanged(nameof(Image));
      }

      // bail out if not same employee
      if (es.EmployeeId != this.targetLoadId)
      {
         IsLoading = false;
         return false;
      }

      // All three requests start before any await so they run in parallel. Only the record fetch
      // is awaited here; the other two are awaited later, each inside its own try.
      var empTask = employeeQuery.GetEmployeeDto(es.EmployeeId);
      var idPhotoTask = employeeImageQuery.GetFace(es.EmployeeId);
      var daysWorkedTask = employeeQuery.GetSecondVisaWorkSummary(es.EmployeeId);
      try
      {
         await Task.WhenAll(empTask);
      }
      catch (Exception ex)
      {
         // A failure to fetch the record shows the error and ends the load with false.
         ShowError(ex.Message);
         IsLoading = false;
         return false;
      }

      var e = await empTask;

      // When the record comes back null, the form keeps only the summary fields and the method
      // still returns true.
      if (e is not null)
      {
         lock (loadLock)
         {
            // Checked again inside the lock, because a newer load may have begun while the record
            // was being fetched.
            if (es.EmployeeId != targetLoadId)
            {
               IsLoading = false;
               ShowError($"skipped {es.EmployeeId} for {targetLoadId}");
               return false;
            }
            var ee = e;

            var workerTags = tagList.Where(a => a.EmployeeId == ee.EmployeeId);
            this.TagNumbers.Clear();
            foreach (var tag in workerTags)
               this.TagNumbers.Add(tag);

            WorkerId = ee.WorkerId;
            PersonTitle = ee.Title;
            Nationality = ee.Nationality;
            // Goes through the setter, so IsDOBValid and Save's can-execute update with the loaded
            // value.
            DateOfBirth = ee.DateOfBirth;
            if (DateOfBirth is not null)
            {
               // Subtracts the years, then takes one off if this year's birthday has not been
               // reached. If the birth year is 30 years before this year and the birthday falls
               // later this year, today is before the date of birth plus 30 years, so Age is 29.
               var today = DateTime.Today;
               Age = today.Year - DateOfBirth.Value.Year;
               if (today < DateOfBirth.Value.AddYears(Age.Value))
                  Age--;
            }
            else Age = null;
            Gender = ee.Gender;
            AccessCard = ee.AccessCard;
            Mobile = ee.PhoneMobile;
            Email = ee.Email;
            AddrStreet = ee.AddrHomeStreet;
            AddrSuburb = ee.AddrHomeSuburb;
            AddrState = ee.AddrHomeState;
            AddrPostcode = ee.AddrHomePostcode;
            AddrCountry = ee.AddrHomeCountry;
            // A null basis selects the first entry. An id that is not in the list gives
            // FirstOrDefault null, which leaves nothing selected.
            if (ee.EmploymentBasis != null)
               EmploymentBasisCV.MoveCurrentTo(employmentBases.FirstOrDefault(a => a.Id == ee.EmploymentBasis));
            else
               EmploymentBasisCV.MoveCurrentToFirst();

            if (ee.ClassificationLevel != null)
            {
               ClassificationLevelCV.MoveCurrentTo(
                         classificationLevels.FirstOrDefault(a => a.Id == ee.ClassificationLevel)
                   );
            }
            else
               ClassificationLevelCV.MoveCurrentToFirst();

            PayRate = ee.PayRateHourly;
            HoursPerWeek = ee.HoursPerWeek;
            PieceRateEnabled = ee.PieceRateEnabled;
            ToilEnabled = ee.ToilEnabled;
            FlexEnabled = ee.FlexEnabled;
            mainJobId = ee.MainJob;
            // Each lookup is by the MainJob id; an id missing from allActivities leaves the name
            // or division null.
            MainJobName = allActivities.FirstOrDefault(a => a.Id == ee.MainJob)?.Description;
            MainJobDivision = allActivities.FirstOrDefault(a => a.Id == ee.MainJob)?.DivisionCode;
            Activities = ee.Activities;
            ActivityLock = ee.ActivityLock;
            OvertimeAllowed = ee.Overtime;
            PayrollId = ee.PayrollId;
            TFN = ee.TaxFileNumber;
            // When the record has no tax type, this method does not move the selection.
            if (ee.TaxType != null)
               TaxTypesCV.MoveCurrentTo(taxTypes.FirstOrDefault(a => a.TaxType == ee.TaxType));

            PassportNumber = ee.PassportNumber;
            DriversLicense = ee.DriversLicense;
            VisaExpiry = ee.VisaExpiry;

            BankName = ee.BankName;
            AccountName = ee.BankAccountName;
            // Going through the setter also resets BSBValid and BSBState for the newly loaded
            // number.
            BSB = ee.BankBSB;
            AccountNumber = ee.BankAccountNumber;
            FundName = ee.SuperFundName;
            USI = ee.SuperFundUSI;
            MemberNumber = ee.SuperFundMemberNumber;
            Notes = ee.Notes;
            CreatedAt = ee.Created;
            Creator = ee.Creator;
            ModifiedAt = ee.Modified;
            Modifier = ee.Modifier;
            StartDate = ee.StartDate;
            LastWorked = ee.LastWorked;
            CessationDate = ee.CessationDate;
            // Loading ends here, before the days-worked summary and the photo arrive, so the form
            // can be used while they finish.
            IsLoading = false;
            DaysWorked = null;
            // Most fields set above are plain auto-properties, so this one call raises all their
            // notifications and queries the commands again.
            raise();
            ImageLoading = true;
            OnPropertyChanged(nameof(ImageLoading));
         }

         try
         {
            // A failure here only shows an error; the photo step below still runs.
            var daysWorked = await daysWorkedTask;
            if (es.EmployeeId != targetLoadId)
            {
               IsLoading = false;
               ShowError($"skipped {es.EmployeeId} for {targetLoadId}");
               return false;
            }
            DaysWorked = daysWorked?.DaysWorked;
            // force days worked to show properly... 
            raise();
         }
         catch (Exception ex)
         {
            ShowError(ex.Message);
         }
         try
         {
            // The stale check comes before the lock, so a superseded load never replaces the new
            // employee's photo.
            var idPhoto = await idPhotoTask;
            if (es.EmployeeId != targetLoadId)
            {
               IsLoading = false;
               ShowError($"skipped {es.EmployeeId} for {targetLoadId}");
               return false;
            }

            lock (loadLock)
            {
               ImageLoading = false;
               OnPropertyChanged(nameof(ImageLoading));
               // A photo is used only when the call succeeded and returned at least one byte;
               // otherwise both images are cleared.
               if (idPhoto.Success && idPhoto.Result!.Length > 0)
               {
                  idCardImage = ImageTool.MakeBitmap(idPhoto.Result!);
                  Image = idCardImage;
                  // Freezing makes the bitmap read-only, so WPF can share it between threads and
                  // bindings.
                  idCardImage.Freeze();
               }
               else
               {
                  idCardImage = null;
                  Image = null;
               }
            }
            ShowMessage("ok");
         }
         catch (Exception exc)
         {
            // Any exception while getting or decoding the photo shows the error and leaves no
            // image.
            ShowError(exc.Message);
            Image = null;
            idCardImage = null;
         }
         // Image is a plain auto-property, so its notification is raised once here for every path
         // above.
         OnPropertyChanged(nameof(Image));
         IsEditingContractor = false;
         try
         {
            // The deductions, entitlements and worker ops panels reload only if they are already
            // open; otherwise they stay cleared until ExecuteShowRelated opens them.
            if (ShowDeductions)
               await DeductionsVM.Load(es.EmployeeId);

            if (ShowEntitlements)
               await EntitlementsVM.Load(es.EmployeeId);

            if (ShowWorkerOps)
               await WorkerOpsVM.Load(e);
         }
         catch (Exception ex)
         {
            ShowError(ex.Message);
         }
      }
      IsLoading = false;
      return true;
   }

   /// <summary>
   /// this should return all of the values in the vm which can be updated
   /// as they are. 
   /// anything which can't be changed should be ignored
   /// </summary>
   /// <returns></returns>
   OrgEmployeeDto ReadInput()
   {
      // The recruiter comes only from the combobox, so with no selection the DTO has no recruiter.
      var recruiter = RecruitersCV.CurrentItem as Contractor;
      var recruiterId = recruiter?.Id;
      var recruiterName = recruiter?.ContractorName;
      // The as cast binds before ??, so the selected contractor wins and currentContractor is used
      // only when nothing is selected.
      var contractor = ContractorsCV.CurrentItem as Contractor ?? currentContractor;

      var ee = new OrgEmployeeDto(
         workerId: WorkerId,
         employeeId: EmployeeId,
         title: PersonTitle?.Trim(),
         firstName: FirstName?.Trim(),
         lastName: LastName?.Trim(),
         knownAs: KnownAs?.Trim(),
         nationality: Nationality?.Trim(),
         dateOfBirth: DateOfBirth,
         gender: Gender,
         contractorId: contractor?.Id,
         contractorName: contractor?.ContractorName,
         recruiterId: recruiterId,
         recruiterName: recruiterName,
         isActive: IsActive,
         accessCard: AccessCard,
         phoneMobile: Mobile?.Trim(),
         email: Email?.Trim(),
         addrHomeStreet: AddrStreet?.Trim(),
         addrHomeSuburb: AddrSuburb?.Trim(),
         addrHomeState: AddrState?.Trim(),
         addrHomePostcode: AddrPostcode?.Trim(),
         addrHomeCountry: AddrCountry?.Trim(),
         employmentBasis: (EmploymentBasisCV.CurrentItem as EmploymentBasis)?.Id,
         payRateHourly: PayRate,
         mainJob: this.mainJobId,
         /** This is the user's free text notes record for job histories */
         activities: Activities,
         activityLock: ActivityLock,
         overtime: OvertimeAllowed,
         taxFileNumber: TFN,
         taxType: (TaxTypesCV.CurrentItem as TaxTableType)?.TaxType,
         passportNumber: PassportNumber?.Trim(),
         driversLicense: DriversLicense?.Trim(),
         visaExpiry: VisaExpiry,
         bankName: BankName?.Trim(),
         bankAccountName: AccountName?.Trim(),
         bankBSB: BSB?.Trim(),
         bankAccountNumber: AccountNumber?.Trim(),
         superFundName: FundName?.Trim(),
         superFundUSI: USI?.Trim(),
         superFundMemberNumber: MemberNumber?.Trim(),
         notes: Notes?.Trim(),
         created: CreatedAt,
         creator: Creator,
         modified: DateTimeOffset.Now,
         modifier: Modifier,
         startDate: StartDate,
         lastWorked: LastWorked!,
         payrollId: PayrollId?.Trim(),
         classificationLevel: (ClassificationLevelCV.CurrentItem as ClassificationLevel)?.Id,
         cessationDate: CessationDate,
         hoursPerWeek: HoursPerWeek,
         pieceRateEnabled: PieceRateEnabled,
         toilEnabled: ToilEnabled,
         flexEnabled: FlexEnabled
         );
      return ee;
   }

   /// <summary>
   /// Public entry to ReadInput; WorkerOpsVM is loaded with this snapshot of the current edits.
   /// </summary>
   public OrgEmployeeDto ToEmployee()
   {
      var ee = ReadInput();
      return ee;
   }

   /// <summary>
   /// Sets Message for the form's binding and publishes the same text as information.
   /// </summary>
   void ShowMessage(string msg)
   {
      Message = msg;
      messageSubject.OnNext((message: msg, isInfo: true));
   }

   /// <summary>
   /// Publishes with isInfo false. A null message is passed through as it is, so subscribers can
   /// receive null.
   /// </summary>
   void ShowError(string? message)
   {
      Message = message;
      messageSubject.OnNext((message: message!, isInfo: false));
   }
   #endregion load

   #region misc features
   /// <summary>
   /// Resetting targetLoadId to -1 makes any load still in progress give up at its next id check.
   /// The lookup lists, the images and the child panels are not cleared here.
   /// </summary>
   public void Clear()
   {
      targetLoadId = -1;
      WorkerId = null;
      EmployeeId = null;
      TagNumbers.Clear();
      PersonTitle = null;
      FirstName = null;
      LastName = null;
      KnownAs = null;
      Nationality = null;
      DateOfBirth = null;
      Age = null;
      Gender = null;
      // MoveCurrentTo(null) clears the selection in each collection view.
      ContractorsCV.MoveCurrentTo(null);
      RecruitersCV.MoveCurrentTo(null);
      this.currentContractor = null;
      this.currentRecruiter = null;
      EmployerName = null;
      IsActive = false;
      AccessCard = null;
      Mobile = null;
      Email = null;
      AddrStreet = null;
      AddrSuburb = null;
      AddrState = null;
      AddrPostcode = null;
      AddrCountry = null;
      EmploymentBasisCV.MoveCurrentTo(null);
      ClassificationLevelCV.MoveCurrentTo(null);
      PayRate = null;
      HoursPerWeek = null;
      // Unlike the other flags, PieceRateEnabled resets to true, so a blank form starts with piece
      // rate on.
      PieceRateEnabled = true;
      ToilEnabled = false;
      FlexEnabled = false;
      mainJobId = null;
      MainJobName = null;
      MainJobDivision = null;
      Activities = null;
      ActivityLock = false;
      OvertimeAllowed = false;
      PayrollId = null;
      TFN = null;
      TaxTypesCV.MoveCurrentTo(null);
      PassportNumber = null;
      DriversLicense = null;
      VisaExpiry = null;
      BankName = null;
      AccountName = null;
      BSB = null;
      AccountNumber = null;
      FundName = null;
      USI = null;
      MemberNumber = null;
      Notes = null;
      CreatedAt = null;
      Creator = null;
      ModifiedAt = null;
      Modifier = null;
      StartDate = null;
      LastWorked = null;
      CessationDate = null;
      DaysWorked = null;
      PayslipCount = null;
      EntityTitle = null;
      IsEditingContractor = false;
      Message = null;

      // raiseSummary refreshes the header and raise refreshes every field and command, which the
      // plain auto-properties above need.
      raiseSummary();
      raise();
   }

   /// <summary>
   /// Raises just the header fields. LoadAsync uses it before the full record has arrived, and the
   /// contractor switch uses it to refresh the names.
   /// </summary>
   void raiseSummary()
   {
      OnPropertyChanged(nameof(EmployeeId));

      OnPropertyChanged(nameof(EntityTitle));
      OnPropertyChanged(nameof(FirstName));
      OnPropertyChanged(nameof(LastName));
      OnPropertyChanged(nameof(KnownAs));
      OnPropertyChanged(nameof(EmployerName));
      OnPropertyChanged(nameof(ContractorName));
      OnPropertyChanged(nameof(GotSomeone));

   }
   /// <summary>
   /// Also raises the computed properties, such as WorkerCode, the tag counts,
   /// IsWorkingHolidayVisa, LastWorkedInterpretation and GotSomeone, whose inputs changed without
   /// their own notifications.
   /// </summary>
   void raise()
   {
      OnPropertyChanged(nameof(WorkerId));
      OnPropertyChanged(nameof(WorkerCode));
      OnPropertyChanged(nameof(EmployeeId));
      OnPropertyChanged(nameof(AnyTagNumbers));
      OnPropertyChanged(nameof(ManyTagNumbers));
      // raise all of  the properties which updated, 
      // so that the binding is correct!
      OnPropertyChanged(nameof(EntityTitle));
      OnPropertyChanged(nameof(PersonTitle));
      OnPropertyChanged(nameof(FirstName));
      OnPropertyChanged(nameof(LastName));
      OnPropertyChanged(nameof(KnownAs));
      OnPropertyChanged(nameof(Nationality));
      OnPropertyChanged(nameof(DateOfBirth));
      OnPropertyChanged(nameof(Age));
      OnPropertyChanged(nameof(Gender));
      OnPropertyChanged(nameof(EmployerName));
      OnPropertyChanged(nameof(ContractorName));

      OnPropertyChanged(nameof(IsActive));
      OnPropertyChanged(nameof(AccessCard));

      OnPropertyChanged(nameof(Mobile));
      OnPropertyChanged(nameof(Email));
      OnPropertyChanged(nameof(AddrStreet));
      OnPropertyChanged(nameof(AddrSuburb));
      OnPropertyChanged(nameof(AddrState));
      OnPropertyChanged(nameof(AddrPostcode));
      OnPropertyChanged(nameof(AddrCountry));

      OnPropertyChanged(nameof(PayRate));
      OnPropertyChanged(nameof(HoursPerWeek));
      OnPropertyChanged(nameof(PieceRateEnabled));
      OnPropertyChanged(nameof(ToilEnabled));
      OnPropertyChanged(nameof(FlexEnabled));

      OnPropertyChanged(nameof(MainJobName));
      OnPropertyChanged(nameof(MainJobDivision));
      OnPropertyChanged(nameof(Activities));
      OnPropertyChanged(nameof(ActivityLock));
      OnPropertyChanged(nameof(OvertimeAllowed));
      OnPropertyChanged(nameof(PayrollId));

      OnPropertyChanged(nameof(TFN));
      OnPropertyChanged(nameof(PassportNumber));
      OnPropertyChanged(nameof(DriversLicense));
      OnPropertyChanged(nameof(VisaExpiry));
      OnPropertyChanged(nameof(IsWorkingHolidayVisa));

      OnPropertyChanged(nameof(BankName));
      OnPropertyChanged(nameof(AccountName));
      OnPropertyChanged(nameof(BSB));
      OnPropertyChanged(nameof(AccountNumber));

      OnPropertyChanged(nameof(FundName));
      OnPropertyChanged(nameof(USI));
      OnPropertyChanged(nameof(MemberNumber));

      OnPropertyChanged(nameof(Notes));
      OnPropertyChanged(nameof(CreatedAt));
      OnPropertyChanged(nameof(Creator));
      OnPropertyChanged(nameof(ModifiedAt));
      OnPropertyChanged(nameof(Modifier));
      OnPropertyChanged(nameof(StartDate));
      OnPropertyChanged(nameof(CessationDate));
      OnPropertyChanged(nameof(LastWorked));
      OnPropertyChanged(nameof(LastWorkedInterpretation));
      OnPropertyChanged(nameof(DaysWorked));

      OnPropertyChanged(nameof(GotSomeone));

      // The commands are queried again because their checks depend on EmployeeId and on the two
      // date rules, which a load or Clear has just changed.
      SaveCommand.RaiseCanExecuteChanged();
      DeactivateCommand.RaiseCanExecuteChanged();
      ActivateCommand.RaiseCanExecuteChanged();
      PrintIdCommand.RaiseCanExecuteChanged();
      PrintHardIdCommand.RaiseCanExecuteChanged();
   }


   #endregion misc features
}
