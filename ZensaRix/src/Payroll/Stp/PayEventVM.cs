/*
 * Presents one Single Touch Payroll history record, with its pay event payload, to the UI and
 * drives sending, regenerating and response checking against the STP service. The constructor
 * wraps the record and builds one child view model per payee, subscribing to each child's
 * regenerate, update and check requests. Each command runs one async operation, guarded by
 * IsDoingSomething, and reports progress through MessageReceived and Message. When it finishes it
 * publishes on Changed so the owner can refresh. After a successful regenerate the record is
 * replaced and the children are rebuilt. One click counter, tied to an employee id, is shared
 * between whole-event and per-employee regeneration.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.Payroll;
using Yummy.Payroll.Stp;
using Yummy.Types;

namespace ZensaRix.Payroll.Stp
{
    public class PayEventVM : Yummy.Types.BindableBase, IDisposable
    {
        private IStpService stpService;
        private IPaygQueries paygQuery;
        private Contractor employer;
        private IPayslipQuery payslipQuery;
        private IEmployeeQuery employeeQuery;
        /// <summary>
        /// Passed in by the owner and never changed here. When true, per-employee actions are
        /// refused and regeneration of an accepted event becomes a full replacement.
        /// </summary>
        private bool mostRecent;

        /// <summary>
        /// Holds the subscriptions to the child view models' request streams, so that reload and
        /// Dispose can detach them.
        /// </summary>
        private List<IDisposable> disposables = new List<IDisposable>();
        private string message;
        private bool isDoingSomething;
        private bool gotBadData;
        private bool hasSubmittedThisFY;
        private string previousBmsId;
        private bool showPreviousBmsId;

        /// <summary>
        /// The owner listens on these through the read-only observables below. Only this class
        /// pushes values into them.
        /// </summary>
        private Subject<PayEventVM> changedSubject = new Subject<PayEventVM>();
        private Subject<string> messageSubject = new Subject<string>();
        private Subject<PayEventVM> exportSubject = new Subject<PayEventVM>();
        private Subject<PayEventVM> detailsSubject = new Subject<PayEventVM>();

        /// <summary>
        /// The statements run in a fixed order: Employees and every command must exist before
        /// loademployees, because loademployees ends with raise(), which calls
        /// RaiseCanExecuteChanged on the commands.
        /// </summary>
        public PayEventVM(StpHistory stp, IEnumerable<StpHistory> individualUpdates, IStpService service, IEmployeeQuery employeeQuery, IPayslipQuery payslipQuery, IPaygQueries paygQuery, Contractor employer, bool enablePreviousBmsId, bool mostRecent = false)
        {
            this.StpHistory = stp;
            this.stpService = service;
            this.employeeQuery = employeeQuery;
            this.payslipQuery = payslipQuery;
            this.paygQuery = paygQuery;
            this.employer = employer;
            this.showPreviousBmsId = enablePreviousBmsId;
            this.mostRecent = mostRecent;

            // Only STP2 payer payloads carry a previous BMS id. For other payload types
            // PreviousBmsId stays null.
            if (PayEvent is Stp2EventPayer payer)
            {
                PreviousBmsId = payer.PreviousBMSID;
            }

            Employees = new System.Collections.ObjectModel.ObservableCollection<PayEventEmployeeVM>();

            SendSingleStpCommand = new DelegateCommand(ExecuteSendStp, CanSendStp);
            RegenCommand = new DelegateCommand(ExecuteRegen, CanRegen);
            ReadResponseCommand = new DelegateCommand(ExecuteReadResponse, CanReadResponse);
            ExportCommand = new DelegateCommand(() =>
            {
                exportSubject.OnNext(this);
            });
            FixWithDefaultsCommand = new DelegateCommand(ExecuteFixWithDefaults);
            ShowDetailsCommand = new DelegateCommand(() =>
            {
                detailsSubject.OnNext(this);
            });

            loademployees(individualUpdates);
        }

        public StpHistory StpHistory { get; private set; }
        /// <summary>
        /// Read from StpHistory on every access, so it follows whatever event SetSTPEvent last
        /// stored.
        /// </summary>
        public IStpPayEvent PayEvent => StpHistory.GetSTPEvent();

        public System.Collections.ObjectModel.ObservableCollection<PayEventEmployeeVM> Employees { get; private set; }

        public string Message
        {
            get => message;
            set
            {
                message = value;
                OnPropertyChanged();
            }
        }

        public bool IsDoingSomething
        {
            get => isDoingSomething;
            private set
            {
                isDoingSomething = value;
                OnPropertyChanged();
            }
        }

        public bool GotBadData
        {
            get => gotBadData;
            private set
            {
                gotBadData = value;
                OnPropertyChanged();
            }
        }

        public bool HasSubmittedThisFY
        {
            get => hasSubmittedThisFY;
            set
            {
                hasSubmittedThisFY = value;
                OnPropertyChanged();
            }
        }

        public string PreviousBmsId
        {
            get => previousBmsId;
            set
            {
                previousBmsId = value;
                OnPropertyChanged();
            }
        }

        public bool ShowPreviousBmsId => showPreviousBmsId;

        /// <summary>
        /// Pass through to StpHistory
        /// </summary>
        public DateTime PayPeriodStart => StpHistory.PayPeriodStart;
        public DateTime PayPeriodEnd => StpHistory.PayPeriodEnd;
        public string ABN => StpHistory.ABN;
        public string TradingName => StpHistory.TradingName;
        public string EmployerName => StpHistory.EmployerName;
        /// <summary>
        /// Shows one name when the trading and legal names match; otherwise it shows both, for
        /// example "Shop (Shop Pty Ltd)".
        /// </summary>
        public string EmployerDisplayName => TradingName == EmployerName ? TradingName : $"{TradingName} ({EmployerName})";
        public string BranchId => StpHistory.BranchId;
        public int ContractorId => StpHistory.ContractorId;
        public string BmsId => StpHistory.BmsId;
        public DateTime EventDate => StpHistory.EventDate;
        public DateTime PaymentDate => StpHistory.PaymentDate;
        public string PayrollTrxId => StpHistory.PayrollTrxId;
        public string Creator => StpHistory.Creator;
        public string StationName => StpHistory.StationName;
        public string AcceptedBy => StpHistory.AcceptedBy;
        public string Payload => StpHistory.Payload;
        public string Status => StpHistory.Status;
        public string Response => StpHistory.Response;
        public DateTimeOffset? SentAt => StpHistory.SentAt;
        public DateTimeOffset? ResponseReceivedAt => StpHistory.ResponseReceivedAt;
        public decimal EmployerPeriodW1 => StpHistory.EmployerPeriodW1;
        public decimal EmployerPeriodW2 => StpHistory.EmployerPeriodW2;
        public bool IsEOFYFinal => StpHistory.IsEOFYFinal;
        public bool IsReplacement => StpHistory.IsReplacement;
        public bool IsUpdate => StpHistory.IsUpdate;

        /// <summary>
        /// Pass through to stp payload
        /// </summary>
        public decimal Gross => PayEvent?.GetGrossPay() ?? decimal.Zero;
        /// <summary>
        /// Like Gross, this reads zero when the record has no payload.
        /// </summary>
        public decimal Tax => PayEvent?.GetTax() ?? decimal.Zero;

        public IObservable<PayEventVM> Changed => changedSubject.AsObservable();
        public IObservable<string> MessageReceived => messageSubject.AsObservable();
        public IObservable<PayEventVM> ExportRequested => exportSubject.AsObservable();
        public IObservable<PayEventVM> DetailsRequested => detailsSubject.AsObservable();

        public DelegateCommand SendSingleStpCommand { get; private set; }
        public DelegateCommand RegenCommand { get; private set; }
        public DelegateCommand ReadResponseCommand { get; private set; }
        public DelegateCommand ExportCommand { get; private set; }
        public DelegateCommand FixWithDefaultsCommand { get; private set; }
        public DelegateCommand ShowDetailsCommand { get; private set; }

        private async void ExecuteSendStp()
        {
            // The checks run in order and stop at the first failure: command state, payload
            // validation, the record's own submit check, then the end-of-year final rule.
            if (!CanSendStp()) { return; } // shortcircuit

            // validate.
            if (!validate(StpHistory))
            {
                this.GotBadData = true;
                return;
            }

            if (!StpHistory.CanSubmit())
            {
                logError($"Not in a send state {StpHistory.TradingName}: {StpHistory.Status}");
                return;
            }

            // An end-of-year final event is refused unless the owner has set HasSubmittedThisFY.
            if (this.IsEOFYFinal && !this.HasSubmittedThisFY)
            {
                logError($"We were unable to process your submission because you have not reported using Single Touch Payroll for that financial year.");
                return;
            }

            // raise() after setting the busy flag re-queries CanExecute, so the send and check
            // buttons are disabled while the await is pending.
            IsDoingSomething = true;
            log($"Sending...");
            raise();
            var sendResult = await stpService.SubmitPayEventAsync(StpHistory);

            if (sendResult.Success)
            {
                logSuccess($"{sendResult.Message}");
            }
            else
            {
                logError($"{sendResult.Message}");
            }

            IsDoingSomething = false;
            raise();
            this.changedSubject.OnNext(this);
        }

        private bool CanSendStp()
        {
            // The button is enabled only when nothing is running and the status is in
            // StpHistory.SubmitStates.
            if (IsDoingSomething) { return false; }

            return Yummy.Payroll.StpHistory.SubmitStates.Contains(StpHistory.Status);
        }

        /// <summary>
        /// regenCounter counts confirmation clicks. regenEmployeeId is 0 for whole-event
        /// regeneration and the employee id for per-employee regeneration, so switching between
        /// them restarts the count.
        /// </summary>
        private int regenCounter;
        private int regenEmployeeId;
        private async void ExecuteRegen()
        {
            if (isDoingSomething) { return; } // shortcircuit

            // check states
            var isSent = StpHistory.Status == "Sent";
            var isTBDPending = StpHistory.Status == "Pending";
            var isTBDAccepted = StpHistory.Status == "Accepted";
            var isReplacement = StpHistory.IsReplacement;

            // Sent and Pending records must have their response read before they can be
            // regenerated. An accepted full replacement cannot be replaced again.
            if (isSent)
            {
                logError($"Check response before resubmitting");
                return;
            }

            if (isTBDPending)
            {
                logError($"Wait and check response before resubmitting");
                return;
            }

            if (isTBDAccepted && isReplacement)
            {
                logError($"Cannot send a second Full File Replacement");
                return;
            }

            if (!StpHistory.CanRegenerate())
            {
                logError($"Cannot regenerate in this state");
                return;
            }

            // A non-zero id means the last click was on an employee row, so the confirmation count
            // restarts for the whole event.
            if (regenEmployeeId != 0) // we chnaged employees so start over
            {
                regenEmployeeId = 0;
                regenCounter = 0;
            }

            // An accepted event needs three clicks. Counter 0 shows a warning and becomes 1,
            // counter 1 asks for confirmation and becomes 2, and at 2 the counter resets and
            // regeneration goes ahead.
            if ((isTBDAccepted) && regenCounter == 0)
            {
                messageSubject.OnNext("This payroll event has been sent. Click again to update.");
            }
            else if ((isTBDAccepted) && regenCounter == 1)
            {
                messageSubject.OnNext($"Click once more to confirm.");
            }

            if (isTBDAccepted && regenCounter < 2)
            {
                regenCounter++;
                return;
            }
            regenCounter = 0;    // proceed.


            var toUpdateFinal = IsEOFYFinal;
            // The | operator binds tighter than &&, so this reads (accepted or replacement) and
            // not most recent. For example, an accepted, non-final, non-update event that is not
            // the most recent gives toUpdate true and replacement false; if it is the most recent
            // it gives toUpdate false and replacement true.
            var toUpdate =  toUpdateFinal || StpHistory.IsUpdate || (isTBDAccepted|isReplacement && !mostRecent);
            var replacement = isTBDAccepted | isReplacement && !toUpdate && mostRecent;

            IsDoingSomething = true;
            raise();
            await doTheRightRegen(toUpdateFinal, toUpdate, replacement);
            IsDoingSomething = false;
            raise();
        }

        private bool CanRegen()
        {
            // Always enabled; ExecuteRegen does its own status checks and reports each refusal as
            // a message.
            return true;
        }

        private async void ExecuteReadResponse()
        {
            if (isDoingSomething) { return; } // shortcircuit

            // Unlike the other commands, this does not publish Changed when it is refused.
            if (!StpHistory.CanPoll())
            {
                logError("Cannot check response in this state");
                return;
            }


            IsDoingSomething = true;
            log($"Querying status of STP submission");
            raise();
            // The record's own AcceptedBy goes with the query, not the signed-in user.
            var res = await this.stpService.CheckResponseAsync(StpHistory, StpHistory.AcceptedBy);

            if (!res.Success)
            {
                logError($"{res.Message}");
            }
            else
            {
                logSuccess($"{res.Message}");
            }
            // Publishes an empty line and clears Message after the result has been shown.
            log("");
            IsDoingSomething = false;
            raise();
            this.changedSubject.OnNext(this);

        }

        private bool CanReadResponse()
        {
            if (IsDoingSomething) { return false; }
            if (StpHistory.CanPoll()) { return true; }

            return false;
        }


        // =======================================
        // regen everything.



        private async Task doTheRightRegen(bool isFinal, bool isUpdate, bool isReplacement)
        {
            // isFinal picks the data source (year-to-date payment summaries or the period's
            // payslips). isUpdate and isReplacement are passed through to the service.
            log(isUpdate ? $"Updating STP payload" : $"Regenerating STP payload");

            // Prefers the user signed in to the STP service and falls back to whoever accepted the
            // original record.
            string acceptedBy = string.IsNullOrEmpty(stpService.SignedInUsername) ? this.StpHistory.AcceptedBy : stpService.SignedInUsername;

            ResultMessage<StpHistory> changes;

            if (isFinal)
            {
                // The financial year runs from 1 July of the year before the payment date's year
                // to 30 June of that year, so a payment dated in June of year Y covers July of Y-1
                // to June of Y.
                var payrolls = await this.paygQuery.GetYtdForContractorAsync(new DateTime(PaymentDate.Year - 1, 7, 1), new DateTime(PaymentDate.Year, 6, 30), employer.Id);

                // On failure or an empty result the stored payload is cleared, so a later send
                // stops at validate with "No payload to send".
                if (payrolls.FailedOrNull)
                {
                    this.StpHistory.SetSTPEvent(null);
                    changes = ResultMessage<StpHistory>.Fail($"Error: {payrolls.Message}");
                }
                else if (payrolls.Result.Count() == 0)
                {
                    this.StpHistory.SetSTPEvent(null);
                    changes = ResultMessage<StpHistory>.Fail($"No payment summaries found for {employer.ContractorName}");
                }
                else
                {
                    var paymentSummaries = payrolls.Result;
                    // Ids are made distinct here because one employee can have more than one
                    // summary row. The payslip path below passes its ids without Distinct.
                    var empDTOs = await employeeQuery.GetEmployeeDtos(paymentSummaries.Select(a => a.EmployeeId).Distinct().ToArray());
                    var employees = empDTOs.Result;

                    if (isUpdate)
                    {
                        changes = await stpService.UpdateThisFinalEventAsync(this.StpHistory, employer, paymentSummaries, employees, acceptedBy, PreviousBmsId);
                    }
                    else
                    {
                        // When reached from ExecuteRegen this branch cannot run, because toUpdate
                        // there is always true whenever IsEOFYFinal is.
                        changes = ResultMessage<StpHistory>.Fail($"this is not possible. contact support.");
                    }
                }
            }
            else
            {
                var payslipres = await this.payslipQuery.GetPayslipYtdsForContractor(PayPeriodStart, PayPeriodEnd, ContractorId);
                // These early returns skip the Changed notification at the end, unlike the
                // failures in the final branch.
                if (!payslipres.Success)
                {
                    logError("Problem loading payslips");
                    return;
                }

                var payslips = payslipres.Result;

                if (payslips.Count() == 0)
                {
                    logError($"No payslips found for {employer.ContractorName}");
                    this.StpHistory.SetSTPEvent(null);
                    return;
                }

                var empDTOs = await employeeQuery.GetEmployeeDtos(payslips.Select(a => a.EmployeeId).ToArray());
                var employees = empDTOs.Result;

                changes = await stpService.RegenerateContractorPayrunAsync(StpHistory, employer, payslips, employees, isUpdate, isReplacement, acceptedBy);
            }

            if (!changes.Success)
            {
                logError(changes.Message);
            }
            else
            {
                // Success replaces the record and rebuilds the employee rows from the returned
                // history.
                reload(changes.Result);
                log("Done.");
            }
            this.changedSubject.OnNext(this);
        }

        private void ExecuteFixWithDefaults()
        {
            // Changes the current payload in place. GotBadData is cleared so the send path can be
            // tried again.
            this.CorrectEvents();
            messageSubject.OnNext($"Click send to submit data corrected with default values.");
            messageSubject.OnNext($"Modified data will not be saved.");
            this.GotBadData = false;
        }

        public int CorrectEvents()
        {
            // Returns the count from the payload's own CorrectEvents. It needs a payload: PayEvent
            // is read without a null check.
            return PayEvent.CorrectEvents(this.employer);
        }


        #region employees

        private void loademployees(IEnumerable<StpHistory> individualUpdates)
        {
            // The record must hold a payload here, because GetPayees is called on it directly.
            var payEvent = this.StpHistory.GetSTPEvent();

            var payees = new List<PayEventEmployeeVM>();
            foreach (var y in payEvent.GetPayees())
            {
                // An individual update belongs to a payee when its first payee has the same
                // payroll id and it is dated after the event's PayUpdateDate. Every update must
                // hold at least one payee, or First throws.
                var updatesForY = individualUpdates.Where(a => a.GetSTPEvent().GetPayees().First().PayeePayrollID == y.PayeePayrollID && a.EventDate > payEvent.PayUpdateDate);
                var eempvm = new PayEventEmployeeVM (y, updatesForY);

                payees.Add(eempvm);
                
            }

            // Rows are added in EmployeeId order, whatever order the payload lists its payees in.
            foreach (var empVM in payees.OrderBy(a=>a.EmployeeId))
            {
                var regenSub = empVM.RegenRequested.Subscribe(this.onRegenEmployee);
                disposables.Add(regenSub);
                var updSub = empVM.UpdateRequested.Subscribe(this.onUpdateEmployee);
                disposables.Add(updSub);
                var chkSub = empVM.CheckRequested.Subscribe(this.onCheckEmployee);
                disposables.Add(chkSub);

                this.Employees.Add(empVM);

            }

            raise();
            GotBadData = false;
        }

        private void reload(StpHistory stpRecord)
        {
            // Old subscriptions are disposed before the rows are cleared so that discarded child
            // view models no longer reach these handlers.
            foreach (var d in this.disposables)
            {
                d.Dispose();
            }
            disposables.Clear();
            Employees.Clear();

            this.StpHistory = stpRecord;
            // Rebuilt with no individual updates, so the new rows start with no per-employee
            // history.
            loademployees(new StpHistory[] { });
        }

        #endregion


        #region snapshot and payload

        /// <summary>
        /// Swaps in an edited payload and refreshes all bound fields, including Gross and Tax.
        /// </summary>
        public void RefreshPayload(STPEventViewModel payEvent)
        {
            this.StpHistory.SetSTPEvent(payEvent);
            raise();
        }

        /// <summary>
        /// Builds a new payload from a shallow copy of the current header and adds each row's
        /// CurrentEvent in Employees order. A row whose event type does not match the header type
        /// makes the cast throw.
        /// </summary>
        public IStpPayEvent BuildCurrentSnapshot()
        {
            if (this.PayEvent is STPEventViewModel stpVm1_100)
            {
                var stpVm = STPEventViewModel.CopyShallow(stpVm1_100);
                foreach (var d in Employees)
                {
                    stpVm.EventRecords.Add((STPEventEmpViewModel)d.CurrentEvent);
                }
                return stpVm;
            }
            else if (this.PayEvent is Stp2EventPayer payer)
            {
                var payer2 = Stp2EventPayer.CopyShallow(payer);
                foreach (var d in Employees)
                {
                    payer2.EventRecords.Add((Stp2EventPayee)d.CurrentEvent);
                }

                return payer2;
            }
            else
            {
                throw new Exception("what is this");
            }
        }

        #endregion


        #region validation


        private bool validate(StpHistory stpHistory)
        {
            // look at the data. complain if problems. complain if the ato is not happy.

            var data = stpHistory.GetSTPEvent();
            // Stops at the first failing group: missing payload, then payee problems, then
            // employer problems. Each failing group sends a heading, one line per problem and an
            // instruction line.
            if (data == null)
            {
                logError("No payload to send. REGENERATE and Send.");
                return false;
            }
            // Falls back to the payload's organisation name only when TradingName is null.
            var employerName = stpHistory?.TradingName ?? data.OrgName;

            var payeeIssues = ScanEvents(data);
            if (payeeIssues.Count() > 0)
            {
                messageSubject.OnNext($"error: Problems in {employerName}");
                foreach (var item in payeeIssues)
                {
                    messageSubject.OnNext($"{item.EmployeeId} {item.Name}: {item.Message}");
                }
                messageSubject.OnNext($"error: a) Enter the correct employee info on the People page. Then REGENERATE and Send.");
                return false;
            }

            // Employer checks go through the STP2 payer validator for every payload type,
            // including the older view model type.
            var empIssues = Stp2EventPayer.Validate(data);
            if (empIssues.Length > 0)
            {
                messageSubject.OnNext($"error: Problems in {employerName}");
                foreach (var item in empIssues)
                {
                    messageSubject.OnNext($"x {item}");
                }
                messageSubject.OnNext($"error: Enter the correct employer info on the People -> Contractors page. Then REGENERATE and Send.");
                return false;
            }

            return true;
        }

        public static IEnumerable<PayeeValidationError> ScanEvents(IStpPayEvent payEvent)
        {
            var list = new List<PayeeValidationError>();

            foreach (var empEvent in payEvent.GetPayees())
            {
                // Only the two known payee types are accepted, and any other type throws.
                var (isValid, errors) = empEvent switch
                {
                    STPEventEmpViewModel empViewModel => STPEventEmpViewModel.ValidateATOInfo(empViewModel),
                    Stp2EventPayee empViewModel => Stp2EventPayee.ValidateATOInfo(empViewModel),
                    _ => throw new Exception("what is this?")
                };

                if (!isValid)
                {
                    foreach (var msg in errors)
                    {
                        // A payroll id that is not numeric is reported as employee 0, since
                        // TryParse leaves 0 on failure.
                        _ = int.TryParse(empEvent.PayeePayrollID, out int id);
                        // Each message becomes its own entry, so a payee with three problems gives
                        // three entries with the same id and name.
                        list.Add(new PayeeValidationError(id, EmployeeSummary.GetDisplayName(empEvent.PayeeFirstName, empEvent.PayeeFamilyName, null), msg));
                    }
                }
            }

            return list.ToArray();
        }
        #endregion

        #region log


        /// <summary>
        /// The prefix on the stream lets listeners tell errors and successes apart. Message keeps
        /// the bare text for the bound view.
        /// </summary>
        private void logError(string msg)
        {
            messageSubject.OnNext($"error: {msg}");
            this.Message = msg;
        }

        private void logSuccess(string msg)
        {
            messageSubject.OnNext($"success: {msg}");
            this.Message = msg;
        }

        private void log(string msg)
        {
            messageSubject.OnNext($"{msg}");
            this.Message = msg;
        }

        /// <summary>
        /// The pass-through properties have no setters of their own, so this must be called
        /// whenever StpHistory or its status changes, or the view shows stale values and command
        /// states.
        /// </summary>
        private void raise()
        {

            OnPropertyChanged(nameof(PayPeriodStart));
            OnPropertyChanged(nameof(PayPeriodEnd));
            OnPropertyChanged(nameof(ABN));
            OnPropertyChanged(nameof(TradingName));
            OnPropertyChanged(nameof(EmployerName));
            OnPropertyChanged(nameof(EmployerDisplayName));
            OnPropertyChanged(nameof(BranchId));
            OnPropertyChanged(nameof(ContractorId));
            OnPropertyChanged(nameof(BmsId));
            OnPropertyChanged(nameof(EventDate));
            OnPropertyChanged(nameof(PaymentDate));
            OnPropertyChanged(nameof(PayrollTrxId));
            OnPropertyChanged(nameof(Creator));
            OnPropertyChanged(nameof(StationName));
            OnPropertyChanged(nameof(AcceptedBy));
            OnPropertyChanged(nameof(Status));
            OnPropertyChanged(nameof(Response));
            OnPropertyChanged(nameof(SentAt));
            OnPropertyChanged(nameof(ResponseReceivedAt));
            OnPropertyChanged(nameof(EmployerPeriodW1));
            OnPropertyChanged(nameof(EmployerPeriodW2));
            OnPropertyChanged(nameof(IsEOFYFinal));
            OnPropertyChanged(nameof(IsReplacement));
            OnPropertyChanged(nameof(IsUpdate));
            OnPropertyChanged(nameof(Gross));
            OnPropertyChanged(nameof(Tax));
            OnPropertyChanged(nameof(IsDoingSomething));


            this.SendSingleStpCommand.RaiseCanExecuteChanged();
            this.RegenCommand.RaiseCanExecuteChanged();
            this.ReadResponseCommand.RaiseCanExecuteChanged();
        }
        #endregion

        #region employees

        private async void onRegenEmployee(PayEventEmployeeVM empVM)
        {
            // Per-employee actions apply only to events that are not the most recent.
            if (mostRecent)
            {
                logError("not supported");
                return;
            }

            var isSent = empVM.IsSent;

            // A different employee restarts the count. The same three-click confirmation as
            // ExecuteRegen then applies to rows already sent.
            if (empVM.EmployeeId != regenEmployeeId) // we chnaged employees so start over
            {
                regenEmployeeId = empVM.EmployeeId;
                regenCounter = 0;
            }

            if ((isSent) && regenCounter == 0)
            {
                messageSubject.OnNext($"This payroll event has been sent. Click again to update.");
            }
            else if ((isSent) && regenCounter == 1)
            {
                messageSubject.OnNext($"Click once more to confirm.");
            }

            if (isSent && regenCounter < 2)
            {
                regenCounter++;
                return;
            }
            regenCounter = 0;    // proceed.

            // The financial year comes from the event's payment date, not from the current date.
            var fy = new YummyFinYear(StpHistory.PaymentDate.Year);
            Message = "Regenerating...";
            var regenRes = await paygQuery.GetOneYtdAsync(fy.StartDate, fy.EndDate, empVM.EmployeeId, employer.Id);
            if (regenRes.FailedOrNull)
            {
                logError($"No payment summary found for {empVM.EmployeeId}: {regenRes.Message}");
                return;
            }
            var regenPaymentSummary = regenRes.Result;
            var dto = await employeeQuery.GetEmployeeDto(regenPaymentSummary.EmployeeId);

            // The original AcceptedBy is reused, not the signed-in user. The result goes to the
            // row whether it succeeded or failed, and the row decides how to show it.
            var changes = await stpService.UpdateIndividualFinalRecordAsync(this.StpHistory, this.employer, regenPaymentSummary, dto, this.StpHistory.AcceptedBy);// already accepted by, so use the same.
            empVM.AddUpdate(changes);
        }

        private async void onUpdateEmployee(PayEventEmployeeVM empVM)
        {
            if (mostRecent)
            {
                logError("not supported");
                return;
            }

            // Does nothing until the row has an update to send, which onRegenEmployee provides
            // through AddUpdate.
            if (empVM.CurrentUpdate == null) { return; }

            var sendRes = await stpService.SubmitPayEventAsync(empVM.CurrentUpdate);

            empVM.SetResponse(sendRes);
        }

        private async void onCheckEmployee(PayEventEmployeeVM empVM)
        {
            if (mostRecent)
            {
                logError("not supported");
                return;
            }

            // Checks the response for the row's pending update with the AcceptedBy stored on that
            // update.
            if (empVM.CurrentUpdate == null) { return; }

            var sendRes = await stpService.CheckResponseAsync(empVM.CurrentUpdate, empVM.CurrentUpdate.AcceptedBy);

            empVM.SetResponse(sendRes);
        }

        #endregion


        /// <summary>
        /// Detaches the child subscriptions. The subjects are left as they are, so any subscribers
        /// the owner still holds stay attached.
        /// </summary>
        public void Dispose()
        {
            foreach (var d in this.disposables)
            {
                d.Dispose();
            }
        }
    }
}
