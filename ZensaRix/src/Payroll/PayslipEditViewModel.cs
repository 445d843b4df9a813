/*
 * Holds one payslip's editable state for the payslips page. Load copies a PayslipDisplayViewModel
 * into line rows and fields, the user edits them, and ToPayslip rebuilds a Payslip from the loaded
 * header plus the edited payment date, notes and lines. The commands do no server work: each
 * pushes the payslip id into a subject that the page subscribes to, except save and piecework,
 * which push the editor itself. Which commands are enabled depends on three things: whether a
 * payslip is loaded, IsWorking and Finalised. Every change to them goes through raise, so the
 * buttons re-evaluate. RefreshLists supplies the lookup lists that lines and the save check draw
 * on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Prism.Commands;
using Yummy.Central;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.List;
using Yummy.Payroll;
using Yummy.Types;
using Yummy.Work;

namespace ZensaRix.Payroll
{
    /// <summary>
    /// Editor of one payslip of the payslips page. It only edits and asks: each command is passed
    /// to the page through an observable, and the page sends it to the server and updates Message,
    /// IsWorking and Finalised.
    /// </summary>
    public class PayslipEditViewModel : BindableBase
    {
        /// <summary>One editable line of the payslip.</summary>
        public class ItemRow : BindableBase
        {
            /// <summary>
            /// Copied from the loaded item and passed back by ToPayslip; a row added with
            /// AddItemCommand keeps 0.
            /// </summary>
            public int PayslipItemId { get; init; }
            /// <summary>
            /// Init-only, so it can't change after load; added rows have none.
            /// </summary>
            public int? SessionId { get; init; }
            public int PayslipItemTypeId { get; set; }
            public int? ActivityId { get; set; }
            public int? LocationId { get; set; }
            public string Description { get; set; }
            public decimal? HoursWorked { get; set; }
            public DateTime? WorkDate { get; set; }

            /// <summary>
            /// Backing fields; Amount stays independent of these until both quantity and rate hold
            /// values.
            /// </summary>
            private decimal? quantity, rate;
            private decimal amount;
            /// <summary>Setting quantity or rate sets the amount to their product, to the cent.</summary>
            public decimal? Quantity { get => quantity; set { quantity = value; recalc(); RaisePropertyChanged(); } }
            /// <summary>
            /// Setting Rate after Quantity is what first fills Amount, because recalc needs both
            /// values.
            /// </summary>
            public decimal? Rate { get => rate; set { rate = value; recalc(); RaisePropertyChanged(); } }
            /// <summary>
            /// Can be set directly. A later Quantity or Rate change overwrites it when both are
            /// present, and a direct value is kept while either is null.
            /// </summary>
            public decimal Amount { get => amount; set { amount = value; RaisePropertyChanged(); } }

            private void recalc()
            {
                // Runs only when both are present; otherwise Amount keeps its last value. Example:
                // 7.5 × 1.255 = 9.4125 gives 9.41, and 0.5 × 0.01 = 0.005 gives 0.01, since
                // midpoints round away from zero.
                if (quantity.HasValue && rate.HasValue)
                    Amount = Math.Round(quantity.Value * rate.Value, 2, MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>
        /// Save and piecework pass the editor itself, so the subscriber can read the lines and call
        /// ToPayslip. The int subjects below carry PayslipId, which is 0 when nothing is loaded.
        /// </summary>
        private readonly Subject<PayslipEditViewModel> payslipSaved = new(), pieceworkRecordGenerated = new();
        private readonly Subject<int> payslipFinalised = new(), payslipUnfinalised = new(), payslipDeleted = new(),
                                      nextPayslip = new(), previousPayslip = new(), payslipEmailed = new(), payslipPDFed = new();
        /// <summary>
        /// Fires once per Load, after every field and line is filled.
        /// </summary>
        private readonly Subject<ResultMessage> payslipLoaded = new();
        /// <summary>
        /// Carries validation text from ExecuteSave; Message itself is set by the page.
        /// </summary>
        private readonly Subject<string> gotMessage = new();
        /// <summary>
        /// The payslip last passed to Load, or null after Clear; the header fields and the command
        /// checks read from it.
        /// </summary>
        private PayslipDisplayViewModel loaded;

        public PayslipEditViewModel(IPayslipQuery payslipQuery, IEmployeeQuery employeeQuery, IOrgConfigQuery orgConfigQuery)
        {
            // Save, finalise, delete, piecework and add-line need canEdit, and unfinalise needs
            // Finalised. Next and previous need only a loaded payslip, so they stay on while a
            // request runs. Email and PDF need a loaded, idle payslip, finalised or not.
            SaveCommand = new DelegateCommand(ExecuteSave, () => canEdit);
            FinaliseCommand = new DelegateCommand(() => payslipFinalised.OnNext(PayslipId), () => canEdit);
            UnfinaliseCommand = new DelegateCommand(() => payslipUnfinalised.OnNext(PayslipId), () => loaded != null && !IsWorking && Finalised);
            DeleteCommand = new DelegateCommand(() => payslipDeleted.OnNext(PayslipId), () => canEdit);
            NextCommand = new DelegateCommand(() => nextPayslip.OnNext(PayslipId), () => loaded != null);
            PreviousCommand = new DelegateCommand(() => previousPayslip.OnNext(PayslipId), () => loaded != null);
            EmailCommand = new DelegateCommand(() => payslipEmailed.OnNext(PayslipId), () => loaded != null && !IsWorking);
            PdfCommand = new DelegateCommand(() => payslipPDFed.OnNext(PayslipId), () => loaded != null && !IsWorking);
            GeneratePieceworkRecordCommand = new DelegateCommand(() => pieceworkRecordGenerated.OnNext(this), () => canEdit);
            // A new line defaults to the first active item type, or to id 0 when the list is
            // empty, which ExecuteSave then rejects.
            AddItemCommand = new DelegateCommand(() => Items.Add(new ItemRow { PayslipItemTypeId = ItemTypes.FirstOrDefault()?.Id ?? 0 }), () => canEdit);
        }

        public IObservable<PayslipEditViewModel> PayslipSaved => payslipSaved.AsObservable();
        public IObservable<PayslipEditViewModel> PieceworkRecordGenerated => pieceworkRecordGenerated.AsObservable();
        public IObservable<int> PayslipFinalised => payslipFinalised.AsObservable();
        public IObservable<int> PayslipUnfinalised => payslipUnfinalised.AsObservable();
        public IObservable<int> PayslipDeleted => payslipDeleted.AsObservable();
        public IObservable<int> NextPayslip => nextPayslip.AsObservable();
        public IObservable<int> PreviousPayslip => previousPayslip.AsObservable();
        public IObservable<int> PayslipEmailed => payslipEmailed.AsObservable();
        public IObservable<int> PayslipPDFed => payslipPDFed.AsObservable();
        public IObservable<ResultMessage> PayslipLoaded => payslipLoaded.AsObservable();
        public IObservable<string> GotMessage => gotMessage.AsObservable();

        public DelegateCommand SaveCommand { get; }
        public DelegateCommand FinaliseCommand { get; }
        public DelegateCommand UnfinaliseCommand { get; }
        public DelegateCommand DeleteCommand { get; }
        public DelegateCommand NextCommand { get; }
        public DelegateCommand PreviousCommand { get; }
        public DelegateCommand EmailCommand { get; }
        public DelegateCommand PdfCommand { get; }
        public DelegateCommand GeneratePieceworkRecordCommand { get; }
        public DelegateCommand AddItemCommand { get; }

        public ObservableCollection<ItemRow> Items { get; } = new ObservableCollection<ItemRow>();
        public IReadOnlyList<Contractor> Contractors { get; private set; } = Array.Empty<Contractor>();
        public IReadOnlyList<PayslipItemType> ItemTypes { get; private set; } = Array.Empty<PayslipItemType>();
        public IReadOnlyList<TimesheetActivity> Activities { get; private set; } = Array.Empty<TimesheetActivity>();
        public IReadOnlyList<Location> Locations { get; private set; } = Array.Empty<Location>();

        /// <summary>
        /// Header values come straight from the loaded payslip and fall back to 0, null or
        /// default(DateTime) when none is loaded. They raise PropertyChanged only through raiseAll.
        /// </summary>
        public int PayslipId => loaded?.PayslipId ?? 0;
        public int EmployeeId => loaded?.EmployeeId ?? 0;
        public string EmployeeName => loaded?.EmployeeName;
        public string EmployerName => loaded?.EmployerName;
        public DateTime PayPeriodStart => loaded?.PayPeriodStart ?? default;
        public DateTime PayPeriodEnd => loaded?.PayPeriodEnd ?? default;

        private DateTime paymentDate;
        public DateTime PaymentDate { get => paymentDate; set { paymentDate = value; RaisePropertyChanged(); } }

        private string notes;
        public string Notes { get => notes; set { notes = value; RaisePropertyChanged(); } }

        private bool finalised;
        /// <summary>
        /// Finalised and IsWorking both feed canEdit, so their setters also re-evaluate every
        /// command.
        /// </summary>
        public bool Finalised { get => finalised; set { finalised = value; RaisePropertyChanged(); raise(); } }

        private bool isWorking;
        public bool IsWorking { get => isWorking; set { isWorking = value; RaisePropertyChanged(); raise(); } }

        private string message;
        public string Message { get => message; set { message = value; RaisePropertyChanged(); } }

        /// <summary>
        /// Computed on every read as the sum of each line's Amount; raiseAll announces it.
        /// </summary>
        public decimal Total => Items.Sum(i => i.Amount);

        /// <summary>
        /// Example: a payslip that is loaded, not working and finalised gives false, so only
        /// unfinalise, navigation, email and PDF stay enabled.
        /// </summary>
        private bool canEdit => loaded != null && !IsWorking && !Finalised;

        public void RefreshLists(IEnumerable<Contractor> contractors, IEnumerable<PayslipItemType> itemTypes,
                                 IEnumerable<TimesheetActivity> activities, IEnumerable<Location> locations)
        {
            // These properties have private setters that raise nothing, so the four notifications
            // below are what update bound lists. A null argument yields an empty list.
            Contractors = contractors?.ToList() ?? new List<Contractor>();
            // Archived item types are dropped, so ExecuteSave rejects lines that still use one.
            ItemTypes = itemTypes?.Where(t => !t.Archived).ToList() ?? new List<PayslipItemType>();
            Activities = activities?.ToList() ?? new List<TimesheetActivity>();
            Locations = locations?.ToList() ?? new List<Location>();
            RaisePropertyChanged(nameof(Contractors));
            RaisePropertyChanged(nameof(ItemTypes));
            RaisePropertyChanged(nameof(Activities));
            RaisePropertyChanged(nameof(Locations));
        }

        public void Clear()
        {
            // Only payslip state is reset; the lookup lists are kept. Once loaded is null, every
            // command check that needs a payslip becomes false.
            loaded = null;
            Items.Clear();
            PaymentDate = default;
            Notes = null;
            Finalised = false;
            raiseAll();
        }

        public void Load(PayslipDisplayViewModel payslip)
        {
            // loaded is set first so that raise, triggered by the Finalised setter below, already
            // sees the payslip.
            loaded = payslip;
            Items.Clear();
            // A null PayslipItems loads no lines. In each row Quantity is set before Rate, and
            // Amount last, so the product computed when Rate is set is replaced by the stored
            // amount; for example, 3 × 1.333 would give 4.00, but a stored 3.99 stays.
            foreach (var i in payslip.GetPayslip().PayslipItems ?? Enumerable.Empty<PayslipItem>())
                Items.Add(new ItemRow
                {
                    PayslipItemId = i.PayslipItemId, SessionId = i.SessionId, PayslipItemTypeId = i.PayslipItemTypeId,
                    ActivityId = i.ActivityId, LocationId = i.LocationId, Description = i.Description,
                    HoursWorked = i.HoursWorked, WorkDate = i.WorkDate, Quantity = i.Quantity, Rate = i.Rate, Amount = i.Amount
                });
            PaymentDate = payslip.PaymentDate;
            Notes = payslip.Notes;
            Finalised = payslip.Finalised;
            // Announces the header fields and Total, which have no setters of their own.
            raiseAll();
            // Emitted last, once the fields and lines are in place.
            payslipLoaded.OnNext(ResultMessage.EmptySuccess);
        }

        /// <summary>
        /// The payslip as edited: the loaded one with this editor's payment date, notes and lines.
        /// </summary>
        public Payslip ToPayslip()
        {
            // Needs Load first: with nothing loaded, loaded.CreatedAt throws
            // NullReferenceException. Creation time, employer, recruiter, super and year-to-date
            // values come from the loaded payslip unchanged. Each row's ids go back as they are,
            // so added rows carry item id 0.
            return new Payslip(PayslipId, loaded.CreatedAt, EmployeeId, loaded.ContractorId, loaded.RecruiterId, Finalised,
                               PayPeriodStart, PayPeriodEnd, PaymentDate, Notes, loaded.SuperFund, loaded.SuperMemberNumber,
                               loaded.GrossYtd, loaded.TaxYtd, loaded.SuperYtd, loaded.IsWorkingHolidayMaker,
                               Items.Select(i => new PayslipItem(i.PayslipItemId, PayslipId, i.PayslipItemTypeId, i.ActivityId, i.Description,
                                                                 i.Quantity, i.Rate, i.Amount, i.LocationId, i.HoursWorked, i.WorkDate, i.SessionId))
                                    .ToList());
        }

        private void ExecuteSave()
        {
            // A line passes only if its type id matches one in ItemTypes, the non-archived list
            // from RefreshLists. If that list is empty every line fails; a payslip with no lines
            // passes.
            var missing = Items.FirstOrDefault(i => ItemTypes.All(t => t.Id != i.PayslipItemTypeId));
            if (missing != null)
            {
                // Only the first failing line is reported, and nothing is sent.
                gotMessage.OnNext($"Line '{missing.Description}' has no valid pay item type");
                return;
            }
            // The page receives the editor, not a Payslip, and calls ToPayslip itself.
            payslipSaved.OnNext(this);
        }

        private void raiseAll()
        {
            // These computed properties have no setters that could raise for them.
            foreach (var p in new[] { nameof(PayslipId), nameof(EmployeeId), nameof(EmployeeName), nameof(EmployerName),
                                      nameof(PayPeriodStart), nameof(PayPeriodEnd), nameof(Total) })
                RaisePropertyChanged(p);
            raise();
        }

        private void raise()
        {
            // Null-conditional because the Finalised and IsWorking setters call this, which would
            // otherwise require every command to exist already.
            SaveCommand?.RaiseCanExecuteChanged();
            FinaliseCommand?.RaiseCanExecuteChanged();
            UnfinaliseCommand?.RaiseCanExecuteChanged();
            DeleteCommand?.RaiseCanExecuteChanged();
            NextCommand?.RaiseCanExecuteChanged();
            PreviousCommand?.RaiseCanExecuteChanged();
            EmailCommand?.RaiseCanExecuteChanged();
            PdfCommand?.RaiseCanExecuteChanged();
            GeneratePieceworkRecordCommand?.RaiseCanExecuteChanged();
            AddItemCommand?.RaiseCanExecuteChanged();
        }
    }
}
