/*
 * Shows one payee's STP pay event, starting from the original payee event and its update history
 * sorted by event date. Whenever a current update exists, the shown figures come from that
 * update's matching payee record, otherwise from the original. The commands do no work themselves:
 * regen, update and check each push this instance onto a subject, and subscribers report back
 * through AddUpdate and SetResponse. The updates list and CurrentUpdate are shared state read by
 * Status, the command guards and loadCurrentProperties.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Yummy.Types;
using Yummy.Payroll;
using Yummy.Payroll.Stp;

namespace ZensaRix.Payroll.Stp
{
    public class PayEventEmployeeVM : BindableBase
    {
        /// <summary>
        /// Each subject backs one public observable, and OnNext passes this instance so one
        /// subscriber can serve every employee row.
        /// </summary>
        Subject<PayEventEmployeeVM> regenSubject = new Subject<PayEventEmployeeVM>();
        Subject<PayEventEmployeeVM> updateSubject = new Subject<PayEventEmployeeVM>();
        Subject<PayEventEmployeeVM> checkSubject = new Subject<PayEventEmployeeVM>();

        IStpPayeeEvent        original;
        List<StpHistory>      updates;
        string                message;
        bool                  isExpanded;
        bool                  isSent;

        public PayEventEmployeeVM(IStpPayeeEvent original, IEnumerable<StpHistory> updates)
        {
            this.original   = original;
            // Sorting ascending by EventDate makes Last() the update with the latest date. ToList
            // gives a list of our own that AddUpdate can append to.
            this.updates    = updates.OrderBy(a => a.EventDate).ToList();

            // int.Parse throws on a non-numeric payroll id. Lookups compare payroll ids
            // as numbers, so an id like "007" matches EmployeeId 7.
            EmployeeId = int.Parse(original.PayeePayrollID);
            // With history, the shown record is looked up in the newest update's payload by
            // payroll id. With none, the original event is shown and CurrentUpdate stays null.
            if (this.updates.Count > 0)
            {
                CurrentUpdate = this.updates.Last();
                CurrentEvent  = getEmployeeRecord(EmployeeId, CurrentUpdate);
            }
            else
            {
                CurrentEvent  = original;
            }
            RegenCommand          = new DelegateCommand(this.ExecuteRegen);
            UpdateCommand         = new DelegateCommand(this.ExecuteUpdate);
            CheckCommand          = new DelegateCommand(this.ExecuteCheck);
            ExpandCommand         = new DelegateCommand(()=>IsExpanded=!IsExpanded);

            loadCurrentProperties(CurrentEvent);
        }

        public StpHistory           CurrentUpdate   { get; private set; }
        public IStpPayeeEvent       CurrentEvent    { get; private set; }

        /// <summary>
        /// Checks updates before touching CurrentUpdate, which is null until the first update
        /// arrives.
        /// </summary>
        public string               Status          { get => updates.Count > 0 ? $"update {CurrentUpdate.Status}" : "original"; }

        /// <summary>
        /// AsObservable hides the subject, so subscribers can listen but cannot push requests
        /// themselves.
        /// </summary>
        public IObservable<PayEventEmployeeVM>  RegenRequested  { get => regenSubject.AsObservable(); }
        public IObservable<PayEventEmployeeVM>  UpdateRequested { get => updateSubject.AsObservable(); }
        public IObservable<PayEventEmployeeVM>  CheckRequested  { get => checkSubject.AsObservable(); }

        public string               Message         { get => message;       set { message = value;   OnPropertyChanged(); } }
        public bool                 IsExpanded      { get => isExpanded;    set { isExpanded = value; OnPropertyChanged(); } }
        public bool                 IsSent          { get => isSent;        set { isSent = value; OnPropertyChanged(); } }

        public int EmployeeId { get; private set; }

        public string EmployeeName { get; private set; }
        public decimal Gross { get; private set; }
        public decimal Tax { get; private set; }
        public string TaxTypeDescription { get; private set; }
        public string TrxId { get; private set; }

        /// <summary>
        /// actions
        /// </summary>
        public DelegateCommand  RegenCommand  { get; private set; }
        public DelegateCommand  UpdateCommand  { get; private set; }
        public DelegateCommand  CheckCommand    { get; private set; }
        public DelegateCommand  ExpandCommand    { get; private set; }
        /// <summary>
        /// Only raises the request; the regenerated payload comes back through AddUpdate.
        /// </summary>
        private async void ExecuteRegen()
        {
            regenSubject.OnNext(this);
        }

        private async void ExecuteUpdate()
        {
            // The null check must come first, or CanSubmit would be called on a null
            // CurrentUpdate.
            if (CurrentUpdate==null)
            {
                Message = "stop it. you must regenerate the payload.";
                return;
            }
            if (!CurrentUpdate.CanSubmit())
            {
                Message = "not in a send state. regenerate first.";
                return;
            }

            // Set before OnNext, so a subscriber that reports back synchronously overwrites
            // "Sending..." with its own message.
            Message = "Sending...";
            updateSubject.OnNext(this);
        }

        private async void ExecuteCheck()
        {
            if (CurrentUpdate == null)
            {
                Message = "stop it. you must regenerate and send the payload.";
                return;
            }
            // Polling is refused unless the current update's state allows it, and the message
            // tells the user why.
            if (!CurrentUpdate.CanPoll())
            {
                Message = "not in a check state.";
                return;
            }
            Message = "Checking status...";
            checkSubject.OnNext(this);
        }
        /// <summary>
        /// methods to be called from subscribers.
        /// </summary>
        public void AddUpdate(ResultMessage<StpHistory> updateResult)
        {
            // On failure only Message changes; updates, CurrentUpdate and the shown figures stay
            // as they were.
            if (updateResult.Success)
            {
                var stp = updateResult.Result;
                // The new update becomes current as soon as it is appended, whatever its
                // EventDate.
                updates.Add(stp);
                CurrentUpdate = stp;
                CurrentEvent = getEmployeeRecord(EmployeeId, stp);

                loadCurrentProperties(CurrentEvent);
            }
            else
            {
                Message = updateResult.Message;
            }
        }

        public void SetResponse(ResultMessage msg)
        {
            // Without a current update there is no status to refresh, so only a message is shown.
            if (CurrentUpdate == null)
            {
                Message = "that's weird...";
                return;
            }
            Message = msg.Message;
            // Status is derived from CurrentUpdate.Status, so it is re-raised for bindings to read
            // it again.
            OnPropertyChanged(nameof(Status));
        }

        /// <summary>
        /// Ids are compared as numbers, so "007" matches 7, and payees with non-numeric ids are
        /// skipped instead of throwing. FirstOrDefault returns the first match, or null if no payee
        /// matches.
        /// </summary>
        static IStpPayeeEvent getEmployeeRecord(int employeeId, StpHistory stp) => stp.GetSTPEvent().GetPayees().FirstOrDefault(a => int.TryParse(a.PayeePayrollID, out var id) && id == employeeId);

        private void loadCurrentProperties(IStpPayeeEvent current)
        {
            EmployeeName        = current.PayeeFirstName + " " + current.PayeeFamilyName;
            Gross               = current.GetGrossPay();
            Tax                 = current.GetTax();
            TaxTypeDescription  = current.GetTaxTypeDescription();

            // Whenever history exists, the update's stored Response replaces any message left by
            // the commands.
            if (updates.Count>0)
            {
                IsExpanded          = true;
                Message             = CurrentUpdate.Response;
                TrxId               = CurrentUpdate.PayrollTrxId;
                IsSent              = StpHistory.SentStates.Contains(CurrentUpdate.Status);
            }
            else
            {
                IsExpanded          = false;
                Message             = "part of original full payload";
                TrxId               = "N/A";
                IsSent              = false;
            }
            // These properties have plain private setters that raise no notifications, so they are
            // announced here. Message, IsExpanded and IsSent already notify from their own
            // setters.
            OnPropertyChanged(nameof(EmployeeName));
            OnPropertyChanged(nameof(Gross));
            OnPropertyChanged(nameof(Tax));
            OnPropertyChanged(nameof(TaxTypeDescription));
            OnPropertyChanged(nameof(TrxId));
            OnPropertyChanged(nameof(Status));

        }
    }
}
