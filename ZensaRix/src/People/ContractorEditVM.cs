/*
 * Backs an edit form for one contractor record. Bindable properties hold each field, Load copies a
 * Contractor into them, and ReadInput builds a new Contractor from them once the name and contact
 * checks pass. Nothing is stored here: Save and MakeRecruiter publish an add or update command on
 * Added or Updated, chosen by whether the record has an id. Other commands publish STP enablement
 * and gross-only toggles on their own observables. BSB lookups run in the background through the
 * injected query, and a shared CancellationTokenSource is swapped on each lookup and on Load so
 * that a late reply is dropped.
 */
using Prism.Commands;
using GalviVan.Employees;
using Yummy.Contractors;
using System;
using System.Collections.Generic;
using Yummy.Types;
using System.Threading.Tasks;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Linq;


namespace ZensaRix.People
{
    public class ContractorEditVM : BindableBase
    {
        /// <summary>
        /// Assigned only by Clear, which gives each freshly cleared form a new value.
        /// </summary>
        public Guid CreationGuid { get; private set; }

        /// <summary>
        /// Set only by the second constructor. With the parameterless constructor it stays null,
        /// but CheckBSBCommand is then never created, so checkBSB cannot be reached through a
        /// command.
        /// </summary>
        private BSBValidationQuery bsbQuery;
        
        /// <summary>
        /// Creates only SaveCommand, so every other command stays null. This is why the BankBSB
        /// setter, Load and Clear test CheckBSBCommand and EnableStpCommand for null before raising
        /// them.
        /// </summary>
        public ContractorEditVM() {
            SaveCommand = new DelegateCommand(ExecuteSave, CanSave);
        }

        /// <summary>
        /// SaveCommand must exist before any property is set, because the name, contact, phone and
        /// ABN setters call SaveCommand.RaiseCanExecuteChanged.
        /// </summary>
        public ContractorEditVM(BSBValidationQuery query) {
            bsbQuery    = query; 
            SaveCommand = new DelegateCommand(ExecuteSave, CanSave);
            CheckBSBCommand = new DelegateCommand(ExecuteCheckBSB, CanCheckBSB);
            EnableStpCommand = new DelegateCommand(ExecuteEnableStp, CanEnableStp);
            SetWorkcoverGrossOnlyCommand = new DelegateCommand(ExecuteSetWorkcoverGrossOnly);
            SetPayrollTaxGrossOnlyCommand = new DelegateCommand(ExecuteSetPayrollTaxGrossOnly);
            MakeRecruiterCommand = new DelegateCommand(ExecuteMakeRecruiter);
        }
        
        #region Bindable Properties

        private int? contractorId;
        /// <summary>
        /// Also raises IdDisplay, because that text is derived from this value.
        /// </summary>
        public int? ContractorId { get { return contractorId; } set { contractorId = value; OnPropertyChanged(nameof(ContractorId)); OnPropertyChanged(nameof(IdDisplay)); } } 
        
        /// <summary>
        /// Display ID, [new] if new.
        /// </summary>
        public string IdDisplay {
            get {
                if (!ContractorId.HasValue)
                    return "[new]";
                // Reached only when an id is present, so this prints the number itself, e.g. 42
                // gives "42".
                return ContractorId.ToString();
            }
        }

        private string contractorName;
        /// <summary>
        /// Re-queries CanSave and calls raise(), so Message, EntityTitle and IdDisplay follow every
        /// edit of the name.
        /// </summary>
        public string ContractorName { get { return contractorName; } set { contractorName = value; OnPropertyChanged(nameof(ContractorName)); SaveCommand.RaiseCanExecuteChanged(); raise(); } }
        
        private decimal commission;
        public decimal Commission { get { return commission; } set { commission = value; OnPropertyChanged(nameof(Commission)); } }

        private decimal workCover;
        public decimal WorkCover { get { return workCover; } set { workCover = value; OnPropertyChanged(nameof(WorkCover)); } }

        private decimal payrollTax;
        public decimal PayrollTax { get { return payrollTax; } set { payrollTax = value; OnPropertyChanged(nameof(PayrollTax)); } }

        private bool isInternal;
        public bool IsInternal { get { return isInternal; } set { isInternal = value; OnPropertyChanged(nameof(IsInternal)); } }

        
        private decimal? grossWagetrigger;
        public decimal? GrossWageTrigger { get { return grossWagetrigger; } set { grossWagetrigger = value; OnPropertyChanged(nameof(GrossWageTrigger)); } }

        private string contactName;
        /// <summary>
        /// Like ContractorName, this field takes part in validation, so it also refreshes Save and
        /// the validation message.
        /// </summary>
        public string ContactName { get { return contactName; } set { contactName = value; OnPropertyChanged(nameof(ContactName)); SaveCommand.RaiseCanExecuteChanged(); raise(); } }

        private string contactPhone;
        public string ContactPhone { get { return contactPhone; } set { contactPhone = value; OnPropertyChanged(nameof(ContactPhone)); SaveCommand.RaiseCanExecuteChanged(); } }
        
        private long? abn;
        /// <summary>
        /// Raises only SaveCommand, even though CanEnableStp also reads ABN. The STP command is
        /// re-queried by Load and Clear.
        /// </summary>
        public long? ABN { get { return abn; } set { abn = value; OnPropertyChanged(nameof(ABN)); SaveCommand.RaiseCanExecuteChanged(); } }

        private string businessName;
        public string BusinessName { get { return businessName; } set { businessName = value; OnPropertyChanged(nameof(BusinessName)); } }

        private string businessStreet;
        public string BusinessStreet { get { return businessStreet; } set { businessStreet = value; OnPropertyChanged(nameof(BusinessStreet)); } }

        private string businessCity;
        public string BusinessCity { get { return businessCity; } set { businessCity = value; OnPropertyChanged(nameof(BusinessCity)); } }

        private string businessState;
        public string BusinessState { get { return businessState; } set { businessState = value; OnPropertyChanged(nameof(BusinessState)); } }

        private int? businessPostcode;
        public int? BusinessPostcode { get { return businessPostcode; } set { businessPostcode = value; OnPropertyChanged(nameof(BusinessPostcode)); } }

        private string businessPhone;
        public string BusinessPhone { get { return businessPhone; } set { businessPhone = value; OnPropertyChanged(nameof(BusinessPhone)); } }

        private string businessEmail;
        public string BusinessEmail { get { return businessEmail; } set { businessEmail = value; OnPropertyChanged(nameof(BusinessEmail)); } }

        private string bankAccountName;
        public string BankAccountName { get { return bankAccountName; } set { bankAccountName = value; OnPropertyChanged(nameof(BankAccountName)); } }

        private string bankLetterCode;
        public string BankLetterCode { get { return bankLetterCode; } set { bankLetterCode = value; OnPropertyChanged(nameof(BankLetterCode)); } }

        private decimal? bankApcaNumber;
        public decimal? BankApcaNumber { get { return bankApcaNumber; } set { bankApcaNumber = value; OnPropertyChanged(nameof(BankApcaNumber)); } }

        private decimal? bankBSB;
        /// <summary>
        /// A change of BSB can enable or disable the check command, because CanCheckBSB only needs
        /// a value to be present.
        /// </summary>
        public decimal? BankBSB { get { return bankBSB; } set { bankBSB = value; OnPropertyChanged(nameof(BankBSB)); if (CheckBSBCommand != null) CheckBSBCommand.RaiseCanExecuteChanged(); } }

        private string bankAccountNumber;
        public string BankAccountNumber { get { return bankAccountNumber; } set { bankAccountNumber = value; OnPropertyChanged(nameof(BankAccountNumber)); } }

        private string authPerson;
        public string AuthPerson { get { return authPerson; } set { authPerson = value; OnPropertyChanged(nameof(AuthPerson)); } }

        private string clearingHouseId;
        public string ClearingHouseId { get { return clearingHouseId; } set { clearingHouseId = value; OnPropertyChanged(nameof(ClearingHouseId)); } }

        private bool ignoreSuperThreshold;
        public bool IgnoreSuperThreshold { get { return ignoreSuperThreshold; } set { ignoreSuperThreshold = value; OnPropertyChanged(nameof(IgnoreSuperThreshold)); } }

        private bool delaySuper;
        public bool DelaySuper { get { return delaySuper; } set { delaySuper = value; OnPropertyChanged(nameof(DelaySuper)); } }

        private bool isLicensed;
        public bool IsLicensed { get { return isLicensed; } set { isLicensed = value; OnPropertyChanged(nameof(IsLicensed)); } }

        private DateTimeOffset? createdAt;
        public DateTimeOffset? CreatedAt { get { return createdAt; } set { createdAt = value; OnPropertyChanged(nameof(CreatedAt)); } }

        private string creator;
        public string Creator { get { return creator; } set { creator = value; OnPropertyChanged(nameof(Creator)); } }

        private bool stpEnabled;
        public bool StpEnabled { get { return stpEnabled; } set { stpEnabled = value; OnPropertyChanged(nameof(StpEnabled)); } }
        
        private Guid? bmsIdMask;
        public Guid? BmsIdMask { get { return bmsIdMask; } set { bmsIdMask = value; OnPropertyChanged(nameof(BmsIdMask)); } }

        private bool archived;
        public bool Archived { get { return archived; } set { archived = value; OnPropertyChanged(nameof(Archived)); } }

        private DateTimeOffset? lastActive;
        public DateTimeOffset? LastActive { get { return lastActive; } private set { lastActive = value; OnPropertyChanged(nameof(LastActive)); } }
        
        private string message;
        public string Message { get { return message; } set { message = value; OnPropertyChanged(nameof(Message)); } }
        
        public string EntityTitle {
            get {
                // The title falls back to "[new]" for a null or empty name. raise() and Load raise
                // the change for it, since it has no setter of its own.
                if (string.IsNullOrEmpty(ContractorName))
                    return "[new]";
                else
                    return ContractorName;
            }
        }

        private bool bsbChecked;
        public bool BSBChecked { get => bsbChecked; set { bsbChecked = value; OnPropertyChanged(nameof(BSBChecked)); } }
        
        private bool bSBCheckPassed;
        public bool BSBCheckPassed { get => bSBCheckPassed; set { bSBCheckPassed = value; OnPropertyChanged(nameof(BSBCheckPassed)); } }
        
        private string bsbMessage;
        public string BSBMessage { get => bsbMessage; set { bsbMessage = value; OnPropertyChanged(nameof(BSBMessage)); } }

        public string BankApcaInput {
            // Pads to six digits, e.g. 1234 shows as "001234". A null number shows as "000000".
            get { return BankApcaNumber.GetValueOrDefault().ToString("000000"); }
            set {
                int ret  = 0;
                // Only a string of exactly six characters is parsed, e.g. "012345" stores 12345.
                // Null, "12345" or any text that is not a number stores 0.
                if (int.TryParse(value == null ? "0" : value.Length == 6 ? value.ToString() : "0", out ret))
                    bankApcaNumber = ret;
                else
                    bankApcaNumber = 0;
                OnPropertyChanged(nameof(BankApcaInput));
            }
        }

        private bool workcoverGrossOnly;
        public bool WorkcoverGrossOnly { get => workcoverGrossOnly; set { workcoverGrossOnly = value; OnPropertyChanged(nameof(WorkcoverGrossOnly)); } }

        private bool payrolltaxGrossOnly;
        public bool PayrollTaxGrossOnly { get => payrolltaxGrossOnly; set { payrolltaxGrossOnly = value; OnPropertyChanged(nameof(PayrollTaxGrossOnly)); } }


        #endregion

        #region Observables

        /// <summary>
        /// Each subject is private and exposed only through AsObservable, so subscribers can listen
        /// but cannot push values.
        /// </summary>
        private readonly Subject<UpdateContractorCommand> updateSubject = new();
        public  IObservable<UpdateContractorCommand> Updated { get { return updateSubject.AsObservable();} }

        private readonly Subject<AddContractorCommand> addSubject = new();
        public  IObservable<AddContractorCommand> Added { get { return addSubject.AsObservable();} }

        private readonly Subject<EnableEmployerSTPCommand> enableStpSubject = new();
        public IObservable<EnableEmployerSTPCommand> StpWasEnabled { get { return enableStpSubject.AsObservable(); }}

        private readonly Subject<bool> workcoverCalculationSubject = new();
        public IObservable<bool> WorkcoverCalculationChanged { get {  return workcoverCalculationSubject.AsObservable(); } }

        private readonly Subject<bool> payrolltaxCalculationSubject = new();
        public IObservable<bool> PayrollTaxCalculationChanged { get {  return payrolltaxCalculationSubject.AsObservable(); } }
        #endregion

        #region Commands and Handlers

        /// <summary>
        /// Replaced on every BSB check and on Load. The running check reads this field for its
        /// token, so cancelling the old source marks any earlier reply as stale.
        /// </summary>
        private CancellationTokenSource bsbTokenSource = new CancellationTokenSource();

        public DelegateCommand SaveCommand { get; private set; }
        private void ExecuteSave() {
            // ReadInput validates again and yields a Contractor only when valid, so c is non-null
            // inside the branch.
            var (valid, _) = ReadInput(out var c);
            // ReadInput sets Id to -1 for a record with no ContractorId, so a new record publishes
            // an add and a loaded one publishes an update. Each command gets a fresh Guid.
            if (valid)
                if (c.Id == -1)
                    addSubject.OnNext(new AddContractorCommand(Guid.NewGuid(), c));
                else
                    updateSubject.OnNext(new UpdateContractorCommand(Guid.NewGuid(), c));
        }

        private bool CanSave() {
            // Save is enabled only when both the contractor name and the contact name hold
            // non-whitespace text.
            var (valid, _) = ValidateInput();
            return valid;
        }

        public DelegateCommand CheckBSBCommand { get; private set; }
        private bool CanCheckBSB() {
            return BankBSB.HasValue;
        }
        /// <summary>
        /// Cancels any earlier check before starting a new one, then runs checkBSB on the thread
        /// pool without waiting for it. The command returns at once, and the result shows up
        /// through the BSB properties.
        /// </summary>
        private async void ExecuteCheckBSB() {
            if (bsbTokenSource != null) {
                bsbTokenSource.Cancel();
                bsbTokenSource = new CancellationTokenSource();
            }
            Task.Run(async () => {
                await checkBSB(bsbTokenSource.Token);
            });
        }


        public DelegateCommand EnableStpCommand { get; private set; }
        private void ExecuteEnableStp() {
            
            // Does nothing if STP is already on or the record has never been saved.
            if (StpEnabled || !contractorId.HasValue)
                return;
            // Requires a saved contractor, so nothing is sent while the id is null.
            // CanEnableStp does not check the id.
            enableStpSubject.OnNext(new EnableEmployerSTPCommand(
                Guid.NewGuid(), 
                contractorId!.Value,
                ABN.GetValueOrDefault().ToString(), 
                businessName, 
                contractorName));
        }
        private bool CanEnableStp() {
            // Needs an ABN and a non-empty business name, and is false once STP is enabled.
            if (!ABN.HasValue || string.IsNullOrEmpty(BusinessName))
                return false;
            return !StpEnabled;
        }

        public DelegateCommand MakeRecruiterCommand { get; private set; }
        private void ExecuteMakeRecruiter() {
            // Builds the same Contractor as Save, marks it as a recruiter, then publishes it as an
            // add or an update by the same id rule.
            var (valid, _) = ReadInput(out var c);
            // c is null when validation failed, and the null-conditional call then skips the
            // conversion.
            c?.MakeIntoRecruiter();
            if (valid)
                if (c.Id == -1)
                    addSubject.OnNext(new AddContractorCommand(Guid.NewGuid(), c));
                else
                    updateSubject.OnNext(new UpdateContractorCommand(Guid.NewGuid(), c));
        }

        public DelegateCommand SetWorkcoverGrossOnlyCommand { get; private set; }

        public DelegateCommand SetPayrollTaxGrossOnlyCommand  { get; private set; }

        private void ExecuteSetWorkcoverGrossOnly() {

            // Flips the current flag, e.g. false becomes true. The property raises its change, and
            // then subscribers receive the new value true.
            var iv = !workcoverGrossOnly;

            WorkcoverGrossOnly = iv;

            this.workcoverCalculationSubject.OnNext(iv);   
             
        }

        private void ExecuteSetPayrollTaxGrossOnly() {

            // Same toggle as the workcover one, but published on PayrollTaxCalculationChanged.
            // Load sets these flags through the properties only, so loading a record emits nothing
            // on either subject.
            var iv = !payrolltaxGrossOnly;

            PayrollTaxGrossOnly = iv;

            this.payrolltaxCalculationSubject.OnNext(iv); 
        }

        #endregion


        /// <summary>
        /// Updates the validation message and the title properties.
        /// </summary>
        public void raise()
        {
            // Called from the ContractorName and ContactName setters.
            var (valid, reasons) = ValidateInput();
            // When input is invalid there is always at least one reason, so First() cannot fail.
            // The company name is checked first, so with both fields blank the message is "Need a
            // company name".
            if (valid)
                this.Message = "";
            else
                this.Message = reasons.First();
            
            OnPropertyChanged(nameof(EntityTitle));
            OnPropertyChanged(nameof(IdDisplay));
        }
    
        
        /// <summary>
        /// Only the contractor name and contact name are checked. The flag is true exactly when no
        /// reason was collected.
        /// </summary>
        private (bool,string[]) ValidateInput()
        {
            List<string> reasons = new List<string>();
            
            if (string.IsNullOrWhiteSpace(this.ContractorName))
                reasons.Add("Need a company name");
            if (string.IsNullOrWhiteSpace(this.ContactName))
                reasons.Add("Need a contact");

            return (reasons.Count == 0, reasons.ToArray());
        }
        
        public void Load(Contractor c)
        {
            // Cancelling here means a lookup still running for the previous record finds its token
            // cancelled after the await, and then leaves that record's data alone.
            if (bsbTokenSource != null) {
                bsbTokenSource.Cancel();
                bsbTokenSource = new CancellationTokenSource();
            }

            ContractorId          = c.Id;
            // ContractorName is set before ContactName, so raise() briefly runs against the
            // previous contact name. The Message is correct again once ContactName is assigned.
            ContractorName        = c.ContractorName;
             this.Commission      = c.Commission; 
            WorkCover             = c.WorkCover; 
            IsInternal            = c.IsInternal; 
            GrossWageTrigger      = c.GrossWageTrigger; 
            ContactName           = c.ContactName;
            ContactPhone          = c.ContactPhone;
            ABN                   = c.ABN;
            BusinessName          = c.BusinessName;
            BusinessStreet        = c.BusinessStreet;
            BusinessCity          = c.BusinessCity;
            BusinessState         = c.BusinessState;
            BusinessPostcode      = c.BusinessPostcode;
            BusinessPhone         = c.BusinessPhone;
            BusinessEmail         = c.BusinessEmail;
            BankLetterCode        = c.BankLetterCode;
            BankAccountName       = c.BankAccountName;
            BankApcaNumber        = c.BankApcaNumber;
            BankBSB               = c.BankBSB;
            BankAccountNumber     = c.BankAccountNumber;
            AuthPerson            = c.AuthPerson;
            ClearingHouseId       = c.ClearingHouseId;
            IgnoreSuperThreshold  = c.IgnoreSuperThreshold;
            DelaySuper            = c.DelaySuper;
            IsLicensed            = c.IsLicensed;
            CreatedAt             = c.CreatedAt;
            Creator               = c.Creator;
            // The form's STP flag comes from the record's IsStpReady value.
            StpEnabled            = c.IsStpReady;
            BmsIdMask             = c.BmsIdMask;
            Archived              = c.Archived;
            LastActive            = c.LastActive.HasValue ? (DateTimeOffset?)c.LastActive : null;
            PayrollTax            = c.PayrollTax;
            // Forces every command to re-evaluate against the newly loaded values.
            SaveCommand.RaiseCanExecuteChanged();
            CheckBSBCommand?.RaiseCanExecuteChanged();
            EnableStpCommand?.RaiseCanExecuteChanged();
            // BSB check state is reset, so a loaded record always starts as unchecked.
            BSBCheckPassed = false;
            BSBMessage = null;
            this.BSBChecked = false;
            
            // Item1 holds the workcover gross-only option and Item2 the payroll tax one.
            var options            = c.GetOptions();
            this.WorkcoverGrossOnly = options.Item1;
            this.PayrollTaxGrossOnly = options.Item2;

            // Raised again at the end so the title and id reflect the final loaded state rather
            // than a value seen mid-load.
            OnPropertyChanged(nameof(EntityTitle));
            OnPropertyChanged(nameof(IdDisplay));
        }

        public void Clear()
        {
            // Each cleared form gets a new CreationGuid. Only the id, name, phone and ABN fields are
            // reset here, and other fields keep their previous values.
            this.CreationGuid = Guid.NewGuid();
            ContractorId = null;
            this.ContractorName = null; 
            this.ContactPhone = null; 
            ContractorName = null; 
            ABN = null;
            SaveCommand.RaiseCanExecuteChanged();
            CheckBSBCommand?.RaiseCanExecuteChanged();
            EnableStpCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Read the chosen values from the UI.
        /// </summary>
        private (bool, string[]) ReadInput(out Contractor msg)
        {
            // Returns the validation result unchanged and sets msg to null when a check fails, so
            // callers must test the flag before using msg.
            var validation = ValidateInput();
            if (!validation.Item1)
            {
                msg = null;
                return validation;
            }

            // A missing id is sent as -1, which ExecuteSave and ExecuteMakeRecruiter treat as a
            // new record. ownerId, lastActive and employerId are always passed as null.
            msg = new Contractor(
                id:                   this.contractorId.HasValue ? this.contractorId.Value : -1, 
                contractorName:       this.ContractorName,
                 ownerId:              null,
                 commission:          this.Commission,
                workCover:            this.WorkCover,
                isInternal:           this.IsInternal,
                grossWageTrigger:     this.GrossWageTrigger,
                contactName:          this.ContactName,
                contactPhone:         this.ContactPhone,
                abn:                  this.ABN,
                businessName:         this.BusinessName ?? this.ContractorName,
                businessStreet:       this.BusinessStreet,
                businessCity:         this.BusinessCity,
                businessState:        this.BusinessState,
                businessPostcode:     this.BusinessPostcode,
                businessPhone:        this.BusinessPhone,
                businessEmail:        this.BusinessEmail,
                bankLetterCode:       this.BankLetterCode,
                bankApcaNumber:       this.BankApcaNumber,
                bankBSB:              this.BankBSB,
                bankAccountNumber:    this.BankAccountNumber,
                authPerson:           this.AuthPerson,
                clearingHouseId:      this.ClearingHouseId,
                ignoreSuperThreshold: this.IgnoreSuperThreshold,
                delaySuper:           this.DelaySuper,
                isLicensed:           this.IsLicensed,
                createdAt:            this.CreatedAt,
                creator:              this.Creator,
                stpEnabled:           this.stpEnabled,
                bmsIdMask:            this.BmsIdMask,
                bankAccountName:      this.BankAccountName ?? this.BusinessName ?? this.ContractorName,
                archived:             Archived, 
                lastActive: null,
                employerId: null,
                payrollTax:           this.PayrollTax
            ); 
            // Success always comes with an empty reason array.
            return (true, new string[0]);
        }


        /// <summary>
        /// Updates BSBMessage, BSBCheckPassed, BankLetterCode and BSBChecked. Because of
        /// ConfigureAwait(false), the assignments after the await run off the calling thread.
        /// </summary>
        private async Task checkBSB(CancellationToken token) {
            try
            {
                // A check that is already cancelled before it starts changes nothing.
                if (token.IsCancellationRequested)
                    return;
                BSBMessage = "Verifying...";
                // The "000000" format keeps leading zeros, so a BSB stored as 62001 is sent as
                // "062001".
                var result   = await bsbQuery.ValidateBSB(BankBSB!.Value.ToString("000000")).ConfigureAwait(false);
                // A reply that arrives after cancellation is thrown away, and the method returns
                // without setting BSBChecked.
                if (token.IsCancellationRequested) {
                    BSBMessage = null;
                    return;
                }
                // Any reply other than "Invalid" counts as a pass and is taken as the bank letter
                // code.
                if (result == "Invalid") {
                    BSBMessage = "Invalid BSB";
                    BSBCheckPassed = false;
                } else {
                    BSBMessage = null;
                    BSBCheckPassed = true;
                    // The code is written only when it differs, which avoids a needless change
                    // notification.
                    if (BankLetterCode != result)
                        BankLetterCode = result;
                }
            } catch {
                // Any exception from the query, including one caused by cancellation, is reported
                // as a failed request.
                BSBCheckPassed = false;
                BSBMessage = "Request failed";
            }
            // Reached after a pass, a fail or an exception, but not after the early returns for
            // cancellation.
            this.BSBChecked = true;

        }


    }
}
