/*
 * Holds the editable fields of one recruiter record, fills them from a Contractor in Load and
 * turns them back into a new Contractor in ReadInput. The save and make-employer commands
 * validate, build that record and push either an add command (Id -1) or an update command onto one
 * of two Rx subjects, exposed as Added and Updated, to which the screen's view model subscribes.
 * The record given to Load is kept and supplies every value the screen cannot edit, so each save
 * depends on a prior Load. Validation has one rule, a non-blank company name, and that rule drives
 * both CanSave and the Message text.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using GalviVan.Employees;
using static System.Reactive.Linq.Observable;
using System.Reactive.Subjects;
using Yummy.Contractors;
using Yummy.Types;
using System.Threading;

namespace ZensaRix.People
{
    /// <summary>
    /// Edit model for a recruiter record. Saving builds a new Contractor from these fields plus the
    /// values of the loaded original that the screen does not edit, and publishes it as an add or
    /// update command.
    /// </summary>
    public class RecruiterEditVM : BindableBase
    {
        #region fields
        /// <summary>
        /// Set only by Load. Besides feeding ReadInput, it backs LastActive, so the displayed value
        /// follows whichever record was loaded last.
        /// </summary>
        private Contractor original;
        /// <summary>
        /// Cancelled and replaced on every Load, so work tied to the previous token is abandoned.
        /// </summary>
        private CancellationTokenSource bsbTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Only the second constructor sets this. The parameterless one leaves it null.
        /// </summary>
        readonly BSBValidationQuery bsbQuery;
        int? contractorId;
        string? contractorName;
        decimal commission;
        decimal workCover;
        bool isInternal;
        decimal? grossWagetrigger;
        string? contactName;
        string? contactPhone;
       
        long? abn;
        string? businessName;
        string? businessStreet;
        string? businessCity;
        string? businessState;
        int? businessPostcode;
        string? businessPhone;
        string? businessEmail;
        bool isLicensed;
        DateTimeOffset? createdAt;
        string? creator;
        bool archived;
        string? message;
        /// <summary>
        /// A Subject forwards each command only to subscribers present at the time of OnNext.
        /// Anything subscribing later does not receive earlier saves.
        /// </summary>
        readonly Subject<UpdateContractorCommand> updateSubject = new Subject<UpdateContractorCommand>();
        readonly Subject<AddContractorCommand> addSubject = new Subject<AddContractorCommand>();
        #endregion
        #region ctors
        /// <summary>
        /// Both constructors build the same commands. They differ only in whether bsbQuery is set.
        /// </summary>
        public RecruiterEditVM()
        {
            // DelegateCommand re-queries CanSave only when RaiseCanExecuteChanged is called, which
            // is why the name setters, Load and Clear all call it.
            this.SaveCommand = new DelegateCommand(this.ExecuteSave, this.CanSave);
            this.MakeEmployerCommand = new DelegateCommand(this.ExecuteMakeEmployer);
            
        }
        public RecruiterEditVM(BSBValidationQuery query)
        {
            this.bsbQuery = query;
            this.SaveCommand = new DelegateCommand(this.ExecuteSave, this.CanSave);
            this.MakeEmployerCommand = new DelegateCommand(this.ExecuteMakeEmployer);
            
        }
        #endregion
        #region properties
        /// <summary>
        /// Replaced with a fresh Guid on every Clear. Load leaves it unchanged.
        /// </summary>
        public Guid CreationGuid { get; private set; }
        public int? ContractorId { get { return this.contractorId; } set { this.contractorId = value; this.OnPropertyChanged("ContractorId"); } }
        /// <summary>
        /// Setting ContractorName or ContactName re-evaluates whether saving is allowed and
        /// refreshes the validation message.
        /// </summary>
        public string? ContractorName { get { return this.contractorName; } set { this.contractorName = value; 
                this.OnPropertyChanged("ContractorName");
                this.SaveCommand.RaiseCanExecuteChanged();
                this.raise();
            } }
        public decimal Commission { get { return this.commission; } set { this.commission = value; this.OnPropertyChanged("Commission"); } }
        public string? ContactName { get { return this.contactName; } set { this.contactName = value; this.OnPropertyChanged("ContactName");
                this.SaveCommand.RaiseCanExecuteChanged();
                this.raise();
            } }
        /// <summary>
        /// Phone changes re-query CanSave but do not refresh Message, because validation does not
        /// look at the phone.
        /// </summary>
        public string? ContactPhone { get { return this.contactPhone; } set { this.contactPhone = value; this.OnPropertyChanged("ContactPhone");
                this.SaveCommand.RaiseCanExecuteChanged();
            } }
        public string? BusinessStreet { get { return this.businessStreet; } set { this.businessStreet = value; this.OnPropertyChanged("BusinessStreet"); } }
        public string? BusinessCity { get { return this.businessCity; } set { this.businessCity = value; this.OnPropertyChanged("BusinessCity"); } }
        public string? BusinessState { get { return this.businessState; } set { this.businessState = value; this.OnPropertyChanged("BusinessState"); } }
        public int? BusinessPostcode { get { return this.businessPostcode; } set { this.businessPostcode = value; this.OnPropertyChanged("BusinessPostcode"); } }
        public string? BusinessPhone { get { return this.businessPhone; } set { this.businessPhone = value; this.OnPropertyChanged("BusinessPhone"); } }
        public string? BusinessEmail { get { return this.businessEmail; } set { this.businessEmail = value; this.OnPropertyChanged("BusinessEmail"); } }
        public bool IsLicensed { get { return this.isLicensed; } set { this.isLicensed = value; this.OnPropertyChanged("IsLicensed"); } }
        public DateTimeOffset? CreatedAt { get { return this.createdAt; } set { this.createdAt = value; this.OnPropertyChanged("CreatedAt"); } }
        public string? Creator { get { return this.creator; } set { this.creator = value; this.OnPropertyChanged("Creator"); } }
        public bool Archived { get { return this.archived; } set { this.archived = value; this.OnPropertyChanged("Archived"); } }
        /// <summary>
        /// Read straight from the loaded record. It is not copied into an editable field.
        /// </summary>
        public DateTimeOffset? LastActive { get { return this.original?.LastActive; } }
        public string? Message { get { return this.message; } set { this.message = value; this.OnPropertyChanged("Message"); } }
        
        /// <summary>
        /// Shows the raw Id once one is set. A blank record made with Id -1 and passed through Load
        /// displays "-1", not "[new]", because Load copies c.Id into ContractorId.
        /// </summary>
        public string IdDisplay
        {
            get
            {
                if (this.ContractorId == null)
                {
                    return "[new]";
                }
                else
                {
                    return this.ContractorId.ToString();
                }
            }
        }
        /// <summary>
        /// Both a null name and an empty name fall back to "[new]". A name of only spaces is
        /// returned as it stands.
        /// </summary>
        public string EntityTitle
        {
            get
            {
                if (!string.IsNullOrEmpty(this.ContractorName))
                {
                    return this.ContractorName;
                }
                else
                {
                    return "[new]";
                }
            }
        }
        public IObservable<UpdateContractorCommand> Updated
        {
            get
            {
                // AsObservable hides the Subject, so subscribers can only listen and cannot push
                // commands of their own.
                return this.updateSubject.AsObservable();
            }
        }
        public IObservable<AddContractorCommand> Added
        {
            get
            {
                return this.addSubject.AsObservable();
            }
        }
        #endregion
        #region commands
        public DelegateCommand MakeEmployerCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        /// <summary>
        /// ReadInput needs Load to have run first, because it dereferences original.
        /// </summary>
        void ExecuteSave()
        {
            (bool valid, _) = this.ReadInput(out Contractor? msg);
            if (valid)
            {
                // When valid is true, ReadInput has always assigned msg, so the null-forgiving
                // access holds. Each command gets its own fresh Guid.
                if (msg!.Id == -1)
                {
                    AddContractorCommand cmd = new AddContractorCommand(Guid.NewGuid(), msg);
                    this.addSubject.OnNext(cmd);
                }
                else
                {
                    UpdateContractorCommand cmd = new UpdateContractorCommand(Guid.NewGuid(), msg!);
                    this.updateSubject.OnNext(cmd);
                }
            }
        }
        /// <summary>
        /// Uses the same check as raise, so the save button is enabled exactly when raise would set
        /// Message to an empty string.
        /// </summary>
        bool CanSave()
        {
            return this.ValidateInput().Item1;
        }
        /// <summary>
        /// Converts the edited recruiter with MakeIntoEmployer and then saves it through the same
        /// add or update path as ExecuteSave.
        /// </summary>
        void ExecuteMakeEmployer()
        {
            (bool valid, _) = this.ReadInput(out Contractor? msg);
            // When validation fails, ReadInput returns msg as null and the null-conditional call
            // is skipped. On success, the conversion is applied to the newly built Contractor
            // before it is published.
            msg?.MakeIntoEmployer();
            if (valid)
            {
                if (msg!.Id == -1)
                {
                    AddContractorCommand cmd = new AddContractorCommand(Guid.NewGuid(), msg);
                    this.addSubject.OnNext(cmd);
                }
                else
                {
                    UpdateContractorCommand cmd = new UpdateContractorCommand(Guid.NewGuid(), msg!);
                    this.updateSubject.OnNext(cmd);
                }
            }
        }
        
        #endregion
        #region methods
        /// <summary>
        /// Shows the first validation problem as the message, or an empty string when the input is
        /// valid.
        /// </summary>
        public void raise()
        {
            (bool valid, var propertyNames) = this.ValidateInput();
            // Runs on every ContractorName and ContactName change, including the ones Load and
            // Clear make.
            if (valid)
            {
                // On success Message becomes an empty string, not null.
                this.Message = "";
                return;
            }
            
            // Only the first problem is shown. With the single rule in ValidateInput, the list has
            // at most one entry.
            this.Message = propertyNames.First();
        }
        (bool success, string[] missing) ValidateInput()
        {
            List<string> missing = new List<string>();
            // Whitespace counts as missing. For example, a name of "   " adds "Need a company
            // name" and makes success false.
            if (string.IsNullOrWhiteSpace(this.ContractorName))
            {
                missing.Add("Need a company name");
            }
            
            // Success is true only when no rule added an entry to the list.
            return (missing.Count == 0, missing.ToArray());
        }
        public void Load(Contractor c)
        {
            if (this.bsbTokenSource != null)
            {
                // Any work still holding the old token sees cancellation, and later work gets the
                // new token.
                this.bsbTokenSource.Cancel();
                this.bsbTokenSource = new CancellationTokenSource();
            }

            this.original = c;
            // Each setter raises its own change notification. The ContractorName and ContactName
            // setters also rerun validation, so after Load the Message already reflects the loaded
            // name.
            this.ContractorId = c.Id;
            this.ContractorName = c.ContractorName;
            this.Commission = c.Commission;
            
            this.ContactName = c.ContactName;
            this.ContactPhone = c.ContactPhone;
            
            this.BusinessStreet = c.BusinessStreet;
            this.BusinessCity = c.BusinessCity;
            this.BusinessState = c.BusinessState;
            this.BusinessPostcode = c.BusinessPostcode;
            this.BusinessPhone = c.BusinessPhone;
            this.BusinessEmail = c.BusinessEmail;
            // IsLicensed is copied back into the saved record, and ContractorVM uses it to pick
            // which editor receives the update result.
            this.IsLicensed = c.IsLicensed;
            
            this.CreatedAt = c.CreatedAt;
            this.Creator = c.Creator;
            this.Archived = c.Archived;
            
            this.SaveCommand.RaiseCanExecuteChanged();
        }
        /// <summary>
        /// Resets only the id, name and phone. The other fields and original keep the last loaded
        /// values until the next Load.
        /// </summary>
        public void Clear()
        {
            // The Guid changes on every Clear, even when nothing else about the screen has
            // changed.
            this.CreationGuid = Guid.NewGuid();
            // With the Id null, a later save takes cid -1 in ReadInput and publishes an add
            // command, while unedited values still come from the last loaded record.
            this.ContractorId = null;
            this.ContractorName = null;
            this.ContactPhone = null; ;
            this.ContractorName = null;
            this.SaveCommand.RaiseCanExecuteChanged();
        }
        (bool success, string[] missing) ReadInput(out Contractor? msg)
        {
            
            (bool success, string[] missing) = this.ValidateInput();
            // On failure msg is null and the missing list is returned, so callers must check the
            // flag before using msg.
            if (!success)
            {
                msg = null;
                return (success, missing)!;
            }
            // A null Id becomes -1, which ExecuteSave treats as a new record.
            int cid = this.contractorId.HasValue ? this.contractorId.Value : -1;
            // Fields the screen cannot edit, such as bank, ABN, super and STP values, are copied
            // from the loaded record so saving does not blank them.
            Contractor originalMonkey = this.original!;
            // BusinessName falls back to the company name when the original has none.
            Contractor c = new Yummy.Contractors.Contractor(
                cid, 
                this.ContractorName, 
                null,
                this.Commission,
                originalMonkey.WorkCover,
                originalMonkey.IsInternal,
                originalMonkey.GrossWageTrigger,
                this.ContactName,
                this.ContactPhone,
                originalMonkey.ABN,
                originalMonkey.BusinessName == null ? this.ContractorName : originalMonkey.BusinessName,
                this.BusinessStreet, 
                this.BusinessCity, 
                this.BusinessState, 
                this.BusinessPostcode,
                this.BusinessPhone,
                this.BusinessEmail,
                originalMonkey.BankLetterCode,
                originalMonkey.BankApcaNumber,
                originalMonkey.BankBSB,
                originalMonkey.BankAccountNumber,
                originalMonkey.AuthPerson,
                originalMonkey.ClearingHouseId,
                originalMonkey.IgnoreSuperThreshold,
                originalMonkey.DelaySuper,
                this.IsLicensed,
                this.CreatedAt,
                this.Creator,
                originalMonkey.StpEnabled,
                originalMonkey.BmsIdMask,
                originalMonkey.BankAccountName,
                this.Archived,
                null,
                null,
                decimal.Zero
                );
            // msg is only assigned here on success. Together with the failure branch, this ensures
            // every return path sets the out parameter.
            msg = c;
            return (true, new string[0]);
        }
        #endregion
    }
}
