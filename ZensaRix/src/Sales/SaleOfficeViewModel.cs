/*
 * Drives the office screen for a single sale: Load copies a Sale into bindable properties and
 * collections, and the commands turn comment, charge, payment and price edits into events. Each
 * edit event is sent through the message stream, applied to the held Sale, and the affected list
 * is rebuilt. The shared state is currentSale, the punnet-type and cultivar lookup lists, the FMS
 * settings and the GST rate, which LoadLists fills on first use. Load must run before any command,
 * because every handler dereferences currentSale. Clear empties the screen, and OfficeClosed
 * reports the sale's Guid when the screen is closed.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows.Data;
using Yummy.App;
using GalviVan.UI;
using Yummy.List;
using Yummy.Packing;
using Yummy.Sales;
using Yummy.Types;
using ZensaRix.Shed;

namespace ZensaRix.Sales
{
    /// <summary>
    /// Has two constructors: the parameterless one builds an in-memory sample sale for display
    /// only, and the injected one wires the services, collections and commands used at run time.
    /// </summary>
    public class SaleOfficeViewModel : NavigationViewModelBase
    {
        /// <summary>
        /// The four service fields are assigned only by the injected constructor and stay null in
        /// the parameterless one.
        /// </summary>
        readonly IMessageStream mediator;
        readonly IPunnetTypeQuery punnetQuery;
        readonly ICultivarQuery cultivarQuery;
        readonly IAppSettingsQuery settingsQuery;

        readonly ObservableCollection<PunnetType> punnetTypeList;
        readonly ObservableCollection<Cultivar> cultivarList;
        /// <summary>
        /// Passed to Envelop on every outgoing event, so the event can be applied to currentSale
        /// after it is sent.
        /// </summary>
        readonly FarmAppSettings app;

        string saleType;
        Sale currentSale;

        /// <summary>
        /// Backs OfficeClosed; ExecuteClose pushes the current sale's Guid into it.
        /// </summary>
        readonly Subject<Guid> closedSubject = new Subject<Guid>();
        readonly ObservableCollection<SaleChargeType> chargeTypes;

        /// <summary>
        /// Filled by LoadLists on its first run; the default-charge builders read commission,
        /// loan-repayment and royalty rates from it.
        /// </summary>
        FMSAppSettings settings;
        decimal currentGst;
        /// <summary>
        /// Holds the comment as last loaded or saved; CanSaveComment compares the live comment
        /// against it.
        /// </summary>
        string originalComment;
        string comment;
        /// <summary>
        /// Holds one subscription per pricing row from the last Load; these are disposed before
        /// replacement so rows from an earlier sale no longer post price events.
        /// </summary>
        IEnumerable<IDisposable> disposablePriceChanges;

        /// <summary>
        /// Creates no services and no commands, and fills the remaining collections through
        /// makeTestSale.
        /// </summary>
        public SaleOfficeViewModel()
        {
            punnetTypeList = new ObservableCollection<PunnetType>();
            cultivarList = new ObservableCollection<Cultivar>();

            chargeTypes = new ObservableCollection<SaleChargeType>(SaleChargeType.GetDefaultList());
            SaleChargeTypes = new ListCollectionView(chargeTypes);

            makeTestSale();
        }
        public SaleOfficeViewModel(
            IMessageStream mediator,
            IPunnetTypeQuery punnetQuery,
            ICultivarQuery cultivarQuery,
            FarmAppSettings appSettings,
            IAppSettingsQuery settingsQuery)
        {
            this.mediator = mediator;
            this.punnetQuery = punnetQuery;
            this.cultivarQuery = cultivarQuery;
            this.app = appSettings;
            this.settingsQuery = settingsQuery;

            punnetTypeList = new ObservableCollection<PunnetType>();
            cultivarList = new ObservableCollection<Cultivar>();

            Pallets = new ObservableCollection<AssignedPalletViewModel>();

            saleItems = new ObservableCollection<TrayPricingVM>();
            SaleItems = new ListCollectionView(saleItems);

            chargeTypes = new ObservableCollection<SaleChargeType>(SaleChargeType.GetDefaultList());
            SaleChargeTypes = new ListCollectionView(chargeTypes);
            // Picking a charge type in the list copies its description onto the pending NewCharge,
            // but only once loadSaleCharges has created one.
            SaleChargeTypes.CurrentChanged += SaleChargeTypes_CurrentChanged;

            saleCharges = new ObservableCollection<SaleChargeVM>();
            SaleCharges = new ListCollectionView(saleCharges);
            // NewCharge and NewPayment stay null until a sale is loaded, and the add handlers
            // return early while they are null.
            NewCharge = null;

            salePayments = new ObservableCollection<SalePaymentVM>();
            SalePayments = new ListCollectionView(salePayments);
            NewPayment = null;

            SplitLineCommand = new DelegateCommand(ExecuteSplit);
            CloseCommand = new DelegateCommand(ExecuteClose);
            // CanSaveComment is re-queried whenever Comment is set and after each save, so the
            // button follows unsaved edits.
            SaveCommentCommand = new DelegateCommand(ExecuteSaveComment, CanSaveComment);

            AddChargeCommand = new DelegateCommand(ExecuteAddCharge);
            DeleteChargeCommand = new DelegateCommand<SaleChargeVM>(ExecuteDeleteCharge);

            AddPaymentCommand = new DelegateCommand(ExecuteAddPayment);
            // CanDeletePayment accepts every payment; the per-payment CanDelete check is made
            // inside ExecuteDeletePayment instead.
            DeletePaymentCommand = new DelegateCommand<SalePaymentVM>(ExecuteDeletePayment, CanDeletePayment);

            ApplyDefaultChargeCommand = new DelegateCommand<string>(ExecuteApplyDefault);
        }

        /// <summary>
        /// Runs on every selection change in SaleChargeTypes and overwrites any description the
        /// user already typed on NewCharge.
        /// </summary>
        void SaleChargeTypes_CurrentChanged(object sender, EventArgs e)
        {
            if (NewCharge == null)
            {
                return;
            }
            var sct = SaleChargeTypes.CurrentItem as SaleChargeType;
            if (sct != null)
            {
                NewCharge.Description = sct.Description;
            }
        }

        public Guid? SaleGuid { get; private set; }
        public int? GrowerSaleId { get; private set; }
        public string DisplayNumber { get; set; }
        public string Creator { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        public string Modifier { get; set; }
        public DateTimeOffset? ModifiedAt { get; private set; }
        public string SaleType => this.saleType;
        public string CustomerName { get; set; }
        public string DeliveryCustomerName { get; set; }
        public string PurchaseOrder { get; set; }
        public DateTime SaleDate { get; set; }
        public DateTime? PackDate { get; set; }
        public DateTimeOffset? DatePosted { get; private set; }
        public string ConsignmentReference { get; private set; }
        /// <summary>
        /// The setter raises no PropertyChanged of its own; raise() announces Comment after Load
        /// and Clear.
        /// </summary>
        public string Comment
        {
            get { return this.comment; }
            set
            {
                comment = value;
                SaveCommentCommand.RaiseCanExecuteChanged();
            }
        }

        public DateTime? DeliveryDate { get; set; }
        public DateTimeOffset? DateShipped { get; private set; }
        public ObservableCollection<AssignedPalletViewModel> Pallets { get; private set; }
        /// <summary>
        /// Trays with no count add 0, so pallets holding 10, null and 5 trays give 15.
        /// </summary>
        public int TrayCount => Pallets.Sum(a => a.TrayCount.GetValueOrDefault(0));
        public bool HasDeliveryCustomer { get; private set; }
        public bool IsCentralCustomer { get; private set; }
        /// <summary>
        /// The money totals are computed by the Sale itself and only forwarded here; after each
        /// change, recalculate tells the view to read them again.
        /// </summary>
        public decimal? SaleGross => currentSale?.SalesGross;
        public decimal? SaleNet => currentSale?.SalesNet;
        public int? UnpricedTrays => currentSale?.UnpricedTrays;
        public decimal? AmountPaid => currentSale?.AmountPaid;
        public decimal? AmountOwing => currentSale?.AmountOwing;
        public decimal? TotalCharges => currentSale?.TotalCharges;
        public string StationName { get; private set; }
        public string ConfirmedStatus { get; private set; }
        public bool IsConfirmed { get; private set; }
        public bool IsPosted { get; private set; }

        ObservableCollection<TrayPricingVM> saleItems;

        public ListCollectionView SaleItems { get; private set; }

        public bool IsEditingPrices { get; private set; }

        ObservableCollection<SaleChargeVM> saleCharges;

        public ListCollectionView SaleCharges { get; private set; }
        public ListCollectionView SaleChargeTypes { get; private set; }

        ObservableCollection<SalePaymentVM> salePayments;
        public ListCollectionView SalePayments { get; private set; }

        public SaleChargeVM NewCharge { get; private set; }
        public SalePaymentVM NewPayment { get; private set; }

        /// <summary>
        /// Exposed as a plain observable, so subscribers cannot push values into it.
        /// </summary>
        public IObservable<Guid> OfficeClosed => closedSubject.AsObservable();

        public DelegateCommand SplitLineCommand { get; private set; }
        public DelegateCommand CloseCommand { get; private set; }
        public DelegateCommand SaveCommentCommand { get; private set; }
        public DelegateCommand AddChargeCommand { get; private set; }
        public DelegateCommand<SaleChargeVM> DeleteChargeCommand { get; private set; }
        public DelegateCommand AddPaymentCommand { get; private set; }
        public DelegateCommand<SalePaymentVM> DeletePaymentCommand { get; private set; }
        public DelegateCommand<string> ApplyDefaultChargeCommand { get; private set; }

        /// <summary>
        /// Only stamps today's date as the delivery date and announces it.
        /// </summary>
        void ExecuteSplit()
        {
            DeliveryDate = DateTime.Today;
            OnPropertyChanged("DeliveryDate");
        }

        void ExecuteClose()
        {
            // Throws if no sale has been loaded; after Clear it publishes Guid.Empty.
            closedSubject.OnNext(this.SaleGuid.Value);
        }

        /// <summary>
        /// The event is sent first and then applied to the local Sale. Resetting originalComment
        /// afterwards disables the save command until the text changes again.
        /// </summary>
        async void ExecuteSaveComment()
        {
            if (!currentSale.SaleGuid.HasValue)
            {
                return;
            }
            var msg = new SaleCommentChangedEvent(Guid.NewGuid(), currentSale.SaleGuid.Value, this.Comment);
            await this.mediator.SendAsync<SaleCommentChangedEvent>(msg);
            currentSale.Apply(msg.Envelop(app));

            originalComment = comment;
            SaveCommentCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Example: a sale loaded with comment "a" and edited to "b" gives true; changing it back
        /// to "a" gives false again.
        /// </summary>
        bool CanSaveComment()
        {
            if (currentSale == null || !currentSale.SaleGuid.HasValue)
            {
                return false;
            }
            if (originalComment == comment)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// NewCharge.Save builds the add event. After it is applied, loadSaleCharges rebuilds the
        /// list and replaces NewCharge with a blank charge, and recalculate refreshes the totals.
        /// </summary>
        async void ExecuteAddCharge()
        {
            if (!currentSale.SaleGuid.HasValue || NewCharge == null)
            {
                return;
            }
            var msg = NewCharge.Save();
            await this.mediator.SendAsync<SaleChargeAddedEvent>(msg);
            currentSale.Apply(msg.Envelop(app));

            loadSaleCharges();
            recalculate();
        }

        /// <summary>
        /// Same send, apply and reload sequence as adding a charge, using the delete event built by
        /// the row's view model.
        /// </summary>
        async void ExecuteDeleteCharge(SaleChargeVM vm)
        {
            if (!currentSale.SaleGuid.HasValue)
            {
                return;
            }
            if (vm == null)
            {
                return;
            }
            var msg = vm.Delete();
            await this.mediator.SendAsync<SaleChargeDeletedEvent>(msg);
            currentSale.Apply(msg.Envelop(app));
            loadSaleCharges();
            recalculate();
        }

        /// <summary>
        /// Mirrors ExecuteAddCharge for payments; loadSalePayments re-sorts the list and resets
        /// NewPayment to a blank payment dated today.
        /// </summary>
        async void ExecuteAddPayment()
        {
            if (!currentSale.SaleGuid.HasValue || NewPayment == null)
            {
                return;
            }
            var msg = NewPayment.Save();
            await this.mediator.SendAsync<SalePaymentAddedEvent>(msg);
            currentSale.Apply(msg.Envelop(app));

            loadSalePayments();
            recalculate();
        }

        /// <summary>
        /// Payments whose view model reports CanDelete as false are silently ignored here.
        /// </summary>
        async void ExecuteDeletePayment(SalePaymentVM vm)
        {
            if (!currentSale.SaleGuid.HasValue)
            {
                return;
            }
            if (vm == null || !vm.CanDelete)
            {
                return;
            }
            var msg = vm.Delete();
            await this.mediator.SendAsync<SalePaymentDeletedEvent>(msg);
            currentSale.Apply(msg.Envelop(app));
            loadSalePayments();
            recalculate();
        }
        bool CanDeletePayment(SalePaymentVM vm)
        {
            return true;
        }

        /// <summary>
        /// The charge key is "commission", "royalty", "loan-repayment", "gst" or "all"; any other
        /// key adds nothing but still reloads charges. A type is added only when the sale has no
        /// charge of that type yet.
        /// </summary>
        async void ExecuteApplyDefault(string charge)
        {
            if (charge == null)
            {
                return;
            }

            // Charge types are found by fixed Ids among chargeTypes; a missing type skips its
            // charge.
            var chargeTypeCommission = chargeTypes.FirstOrDefault(a => a.Id == 6);
            var chargeTypeRoyalty = chargeTypes.FirstOrDefault(a => a.Id == 2);
            var chargeTypeLoanRepayment = chargeTypes.FirstOrDefault(a => a.Id == 5);
            var chargeTypeGst = chargeTypes.FirstOrDefault(a => a.Id == 3);

            // All non-GST charges are built before any is sent, so their amounts and duplicate
            // checks all see the charges as they stood when the command began.
            var newCharges = new List<SaleCharge>();
            if (charge == "commission" || charge == "all")
            {
                if (chargeTypeCommission != null &&
                    !currentSale.Charges.Any(a => a.ChargeTypeId == chargeTypeCommission.Id))
                {
                    newCharges.Add(makeChargeCommission(chargeTypeCommission));
                }
            }
            if (charge == "royalty" || charge == "all")
            {
                if (chargeTypeRoyalty != null &&
                    !currentSale.Charges.Any(a => a.ChargeTypeId == chargeTypeRoyalty.Id))
                {
                    newCharges.Add(makeChargeRoyalty(chargeTypeRoyalty));
                }
            }
            if (charge == "loan-repayment" || charge == "all")
            {
                if (chargeTypeLoanRepayment != null &&
                    !currentSale.Charges.Any(a => a.ChargeTypeId == chargeTypeLoanRepayment.Id))
                {
                    var sc = makeChargeLoanRepayment(chargeTypeLoanRepayment);
                    newCharges.Add(sc);
                }
            }
            foreach (var ch in newCharges)
            {
                // Commission, royalty and loan repayment amounts of zero are not sent; a zero GST
                // charge still is.
                if (ch.Amount != decimal.Zero)
                {
                    await applyCharge(ch);
                }
            }

            // GST is handled last, after the other new charges have been sent and applied, so
            // makeChargeGst reads currentSale.Charges as it stands at that point.
            if (charge == "gst" || charge == "all")
            {
                if (chargeTypeGst != null &&
                    !currentSale.Charges.Any(a => a.ChargeTypeId == chargeTypeGst.Id))
                {
                    await applyCharge(makeChargeGst(chargeTypeGst));
                }
            }

            loadSaleCharges();
            recalculate();
        }

        SaleCharge makeChargeCommission(SaleChargeType sct)
        {
            // Commission is the default rate times the sale gross; for example, 0.05 × 2000 = 100.
            // A missing rate gives 0, and ExecuteApplyDefault then skips the charge.
            var amt = settings.SalesCommissionDefault.GetValueOrDefault() * (currentSale.SalesGross);
            return new SaleCharge(Guid.NewGuid(), default(int?), currentSale.GrowerSaleId, sct.Id, sct.Description, amt, sct.Taxable);
        }

        SaleCharge makeChargeRoyalty(SaleChargeType sct)
        {
            // For each distinct cultivar in the sale's trays, its royalty rate is looked up by
            // cultivar description; cultivars with no rate add nothing.
            var cultivarsInSale = currentSale.Pallets.SelectMany(p => p.Trays).Select(t => t.CultivarId).Distinct();
            decimal amt = 0;
            // Kilograms per tray = DefaultTrayCount × Weight / 1000; for example, 15 × 250 / 1000
            // = 3.75 kg. A punnet type not in the list counts as 0 kg.
            Func<int, decimal> getKgsPerTray = punId =>
            {
                var pt = punnetTypeList.FirstOrDefault(a => a.PunnetTypeId == punId);
                return (decimal)(pt?.DefaultTrayCount ?? 0) * (decimal)(pt?.Weight ?? 0) / 1000;
            };
            foreach (var cult in cultivarsInSale)
            {
                var c = cultivarList.FirstOrDefault(a => a.CultivarGuid == cult);
                var r = settings.GlobalAppSettings.GetRoyalty(c.Description);
                if (r.HasValue)
                {
                    // Example: 132 trays at 3.75 kg give 495 kg, and at a rate of 0.2 this adds 99
                    // to the charge.
                    decimal kgs = currentSale.Pallets.SelectMany(p => p.Trays).Where(t => t.CultivarId == cult).Sum(t => getKgsPerTray(t.PunnetTypeId) * t.TrayCount);
                    amt += r.GetValueOrDefault() * kgs;
                }
            }
            return new SaleCharge(Guid.NewGuid(), default(int?), currentSale.GrowerSaleId, sct.Id, sct.Description, amt, sct.Taxable);
        }

        SaleCharge makeChargeLoanRepayment(SaleChargeType sct)
        {
            // Uses the same rate-times-gross pattern as commission, with the loan-repayment
            // default.
            var amt = settings.SalesLoanRepaymentDefault.GetValueOrDefault() * currentSale.SalesGross;
            return new SaleCharge(Guid.NewGuid(), default(int?), currentSale.GrowerSaleId, sct.Id, sct.Description, amt, sct.Taxable);
        }

        SaleCharge makeChargeGst(SaleChargeType sct)
        {
            // Only taxable charges count; for example, a taxable 134 freight charge at the rate of
            // 0.1 gives 13.4.
            var amt = currentSale.Charges.Where(a => a.Taxable).Sum(a => a.Amount) * currentGst;
            return new SaleCharge(Guid.NewGuid(), default(int?), currentSale.GrowerSaleId, sct.Id, sct.Description, amt, sct.Taxable);
        }

        /// <summary>
        /// Wraps the charge in an add event keyed by the current sale's Guid, sends it, then
        /// applies it locally. Callers reload the list and totals afterwards.
        /// </summary>
        async Task applyCharge(SaleCharge ch)
        {
            var msg = new Yummy.Sales.SaleChargeAddedEvent(Guid.NewGuid(), currentSale.SaleGuid.Value, ch);
            await this.mediator.SendAsync<SaleChargeAddedEvent>(msg);
            currentSale.Apply(msg.Envelop(app));
        }

        /// <summary>
        /// currentSale is set and the lookup lists are loaded first, because the pallet and pricing
        /// view models are built against those lists.
        /// </summary>
        public async Task Load(Sale sale)
        {
            currentSale = sale;
            await LoadLists();

            SaleGuid = sale.SaleGuid;
            GrowerSaleId = sale.GrowerSaleId;
            DisplayNumber = sale.GrowerSaleId.ToString();
            // Runs after SaleGuid, GrowerSaleId and DisplayNumber are already assigned, so a
            // failed load leaves those three changed.
            if (!sale.SaleGuid.HasValue) throw new Exception("can't handle this sale with no Guid. Id: " + this.DisplayNumber);
            Creator = sale.Creator;
            CreatedAt = sale.CreatedAt;
            // SaleTypeId 1 shows "Invoice"; every other id shows "Consignment".
            saleType = sale.SaleTypeId == 1 ? "Invoice" : "Consignment";
            CustomerName = sale.CustomerName;
            DeliveryCustomerName = sale.DeliveryCustomerName;
            HasDeliveryCustomer = sale.DeliverToCustomer.HasValue;
            PurchaseOrder = sale.PurchaseOrder;
            SaleDate = sale.SaleDate;
            // Takes the first pallet's pack date; with no pallets it is default(DateTime), not
            // null.
            PackDate = sale.Pallets.Select(p => p.PackedAt.Date).FirstOrDefault();
            DeliveryDate = sale.DeliveryDate;
            loadPallets();
            // Confirmed and posted both come from DatePosted, so they always agree after a load.
            ConfirmedStatus = sale.DatePosted.HasValue ? "Confirmed" : "Unconfirmed";
            IsConfirmed = sale.DatePosted.HasValue;
            IsPosted = sale.DatePosted.HasValue;
            DatePosted = sale.DatePosted;
            ConsignmentReference = sale.ConsignmentReference;
            comment = sale.Comment;
            originalComment = comment;

            // New pricing rows are built before the old subscriptions are disposed; each new row's
            // price changes are then routed to saleItem_PriceChanged.
            var newSaleItems = TrayPricingVM.FromRecords(sale.GetTrayPricings(punnetTypeList, cultivarList), sale.SaleGuid.Value);
            if (disposablePriceChanges != null)
            {
                foreach (var a in disposablePriceChanges)
                {
                    a.Dispose();
                }
            }
            disposablePriceChanges = newSaleItems.Select(a => a.PriceChanged.Subscribe(saleItem_PriceChanged)).ToArray();

            // The existing collection is refilled rather than replaced, so the SaleItems view
            // built in the constructor stays bound to it.
            saleItems.Clear();
            foreach (var a in newSaleItems)
            {
                saleItems.Add(a);
            }

            loadSaleCharges();
            loadSalePayments();

            // Announces the plain properties first; recalculate then announces the totals read
            // from currentSale.
            raise();

            currentSale = sale;

            recalculate();

        }

        /// <summary>
        /// Rebuilds the charge rows from the sale and creates a fresh pending charge with charge
        /// type id 1, an empty description, a zero amount and not taxable.
        /// </summary>
        void loadSaleCharges()
        {
            var charges = SaleChargeVM.FromRecords(currentSale.Charges, currentSale.SaleGuid.Value, chargeTypes);
            saleCharges.Clear();
            foreach (var a in charges)
            {
                saleCharges.Add(a);
            }
            NewCharge = new SaleChargeVM(new SaleCharge(Guid.NewGuid(), default(int?), currentSale.GrowerSaleId, 1, "", decimal.Zero, false), currentSale.SaleGuid.Value,
                chargeTypes);
            OnPropertyChanged("NewCharge");
        }

        /// <summary>
        /// Builds a new collection instead of reusing the old one, which is why the view must be
        /// told that Pallets changed.
        /// </summary>
        void loadPallets()
        {
            Pallets.Clear();
            Pallets = new ObservableCollection<AssignedPalletViewModel>(currentSale.Pallets.Select(p => new AssignedPalletViewModel(p, punnetTypeList, cultivarList)));
            OnPropertyChanged("Pallets");
        }

        /// <summary>
        /// Payments are listed in date order, and the pending payment starts at today's date with a
        /// zero amount and no note.
        /// </summary>
        void loadSalePayments()
        {
            var sp = SalePaymentVM.FromRecords(currentSale.Payments, currentSale.SaleGuid.Value).OrderBy(a => a.PaymentDate);
            salePayments.Clear();
            foreach (var a in sp)
            {
                salePayments.Add(a);
            }
            NewPayment = new SalePaymentVM(new SalePayment(default(int?), currentSale.GrowerSaleId, DateTime.Today, decimal.Zero, String.Empty, DateTimeOffset.Now), this.currentSale.SaleGuid.Value);
            OnPropertyChanged("NewPayment");
        }

        /// <summary>
        /// Loads only when asked to reload or when the punnet list is empty, so settings and
        /// currentGst are also set only on those runs. Both lookup lists are cleared and refilled
        /// together.
        /// </summary>
        async Task LoadLists(bool reload = false)
        {
            if (reload || punnetTypeList.Count == 0)
            {
                punnetTypeList.Clear();
                cultivarList.Clear();
                var punnets = await punnetQuery.GetAllAsync();
                var cults = await cultivarQuery.GetAllAsync();
                punnets.ToList().ForEach(a => punnetTypeList.Add(a));
                cults.ToList().ForEach(a => cultivarList.Add(a));
                // we assume a GST of 10% hardcoded for now!  
                var settingsResult = await settingsQuery.GetFMSSettings();
                settings = settingsResult.Result;
                currentGst = 0.1m;
            }
        }

        /// <summary>
        /// Raises notices only for the totals forwarded from currentSale; TrayCount is raised by
        /// raise() instead.
        /// </summary>
        void recalculate()
        {
            OnPropertyChanged("SaleGross");
            OnPropertyChanged("SaleNet");
            OnPropertyChanged("UnpricedTrays");
            OnPropertyChanged("AmountPaid");
            OnPropertyChanged("AmountOwing");
            OnPropertyChanged("TotalCharges");
        }

        /// <summary>
        /// SaleGuid becomes Guid.Empty rather than null. Pricing subscriptions are disposed, and
        /// the pending charge and payment become null, so the add commands do nothing until the
        /// next Load.
        /// </summary>
        public void Clear()
        {
            SaleGuid = Guid.Empty;
            DisplayNumber = "";
            Creator = "";
            CreatedAt = DateTimeOffset.Now;
            SaleDate = DateTime.Today;
            DeliveryDate = DateTime.Today;
            DatePosted = null;
            ConfirmedStatus = null;
            StationName = null;
            IsPosted = false;
            Pallets.Clear();
            saleItems.Clear();
            if (disposablePriceChanges != null)
            {
                foreach (var a in disposablePriceChanges)
                {
                    a.Dispose();
                }
                disposablePriceChanges = null;
            }
            saleCharges.Clear();
            salePayments.Clear();
            comment = null;
            originalComment = null;
            NewCharge = null;
            NewPayment = null;
            raise();
            SaveCommentCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Notifies the view of every plain property at once, since most setters raise nothing
        /// themselves.
        /// </summary>
        void raise()
        {
            OnPropertyChanged("DisplayNumber");
            OnPropertyChanged("SaleType");
            OnPropertyChanged("CustomerName");
            OnPropertyChanged("DeliveryCustomerName");
            OnPropertyChanged("PurchaseOrder");
            OnPropertyChanged("Creator");
            OnPropertyChanged("CreatedAt");
            OnPropertyChanged("SaleDate");
            OnPropertyChanged("DeliveryDate");
            OnPropertyChanged("DatePosted");
            OnPropertyChanged("IsPosted");
            OnPropertyChanged("ConfirmedStatus");
            OnPropertyChanged("StationName");
            OnPropertyChanged("Pallets");
            OnPropertyChanged("TrayCount");
            OnPropertyChanged("SaleItems");
            OnPropertyChanged("IsEditingPrices");
            OnPropertyChanged("NewCharge");
            OnPropertyChanged("NewPayment");
            OnPropertyChanged("Comment");
        }

        /// <summary>
        /// Called for each price edit on a pricing row: the event is sent, then the pallets and
        /// totals are rebuilt so that tray prices and gross reflect the edit.
        /// </summary>
        async void saleItem_PriceChanged(SaleTraysPricedEvent msg)
        {
            await mediator.SendAsync<SaleTraysPricedEvent>(msg);
            loadPallets();
            recalculate();
        }

        /// <summary>
        /// Builds a sample sale with two punnet types, two cultivars and four pallets, together
        /// with sample charges and payments, so the screen has content without any services.
        /// </summary>
        void makeTestSale()
        {
            int gross = 18;
            var clientId = Guid.NewGuid();
            {
                var pts = new List<PunnetType>();
                pts.Add(new PunnetType(1, "250g Lidded", "250L", 250, 15, false, 1, 0m, "T15", "250L", false, "Punnet", "Tray", "S"));
                pts.Add(new PunnetType(2, "500g Lidded", "500L", 500, 8, false, 1, 0m, "T08", "500L", false, "Punnet", "Tray", "S"));
                var cults = new List<Cultivar>();
                var cult1 = Guid.NewGuid();
                var cult2 = Guid.NewGuid();
                cults.Add(new Cultivar(cult1, 1, "Festival", "ooh", "STFE", "S", false));
                cults.Add(new Cultivar(cult2, 2, "Splendor", "ooh", "STSP", "S", false));
                var t1 = new PalletTray[]
                {
                    new PalletTray(1, Guid.NewGuid(), 1,cult2,"XXL","Firsts", 132, 31.0m, gross )
                };
                var t2 = new PalletTray[] { new PalletTray(10, Guid.NewGuid(), 1, cult2, "XXL", "Firsts", 132, 32, gross) };

                var t3 = new PalletTray[] { new PalletTray(20, Guid.NewGuid(), 1, cult2, "XXL", "Firsts", 78, null, gross) ,
                new PalletTray(20, Guid.NewGuid(), 1, cult2, "L", "Firsts", 18, null, gross),
                new PalletTray(20, Guid.NewGuid(), 1, cult1, "XXL", "Firsts", 36, null, gross)};

                var t4 = new PalletTray[] { new PalletTray(10, Guid.NewGuid(), 2, cult2, "MIX", "Seconds", 32, null, gross),
                new PalletTray(10, Guid.NewGuid(), 2, cult1, "MIX", "Seconds", 100, null, gross) };
                var palls = new List<Pallet>();
                palls.Add(new Pallet(20001, 3201, Guid.NewGuid(), DateTimeOffset.Now.AddHours(1.4), "DEV-PACK", "Sam", default(int?), clientId, "demogrower", DateTime.Today, null, null, null, null, t1));
                palls.Add(new Pallet(20002, 3202, Guid.NewGuid(), DateTimeOffset.Now.AddHours(1.8), "DEV-PACK", "Sam", default(int?), clientId, "demogrower", DateTime.Today, null, null, null, null, t2));
                palls.Add(new Pallet(20003, 3203, Guid.NewGuid(), DateTimeOffset.Now.AddHours(2.1), "DEV-PACK", "Sam", default(int?), clientId, "demogrower", DateTime.Today, null, null, null, null, t3));
                palls.Add(new Pallet(20003, 3203, Guid.NewGuid(), DateTimeOffset.Now.AddHours(2.9), "DEV-PACK", "Sam", default(int?), clientId, "demogrower", DateTime.Today, null, null, null, null, t4));
                var charges = new List<SaleCharge>();
                var sale1 = new Sale("demogrower", -1, clientId, DateTimeOffset.Now, DateTimeOffset.Now, "devuser", "devuser", 1, 1, "OOOOHGRCROOA", DateTime.Now,null,"123", palls.ToArray(), "Harbour Grocers Central", DateTime.Today, default(DateTimeOffset?), default(DateTimeOffset?), null, false, charges.ToArray(), default(DateTimeOffset?), default(DateTimeOffset?), default(decimal?), new SalePayment[0], default(int?));
                DisplayNumber = sale1.GrowerSaleId.ToString();
                Creator = sale1.Creator;
                SaleDate = sale1.SaleDate;
                DeliveryDate = sale1.DeliveryDate;
                Pallets = new ObservableCollection<AssignedPalletViewModel>(sale1.Pallets.Select(p => new AssignedPalletViewModel(p, pts, cults)));
                DateShipped = sale1.DateShipped;
                IsPosted = sale1.DatePosted.HasValue;
                // Pricing rows are built from the empty member lookup lists, not from the local
                // sample lists.
                var sis = TrayPricingVM.FromRecords(sale1.GetTrayPricings(punnetTypeList, this.cultivarList), sale1.SaleGuid.Value).ToArray();
                saleItems = new ObservableCollection<TrayPricingVM>();
                for (int i=0;i<sis.Length;i++)
                {
                    // The second pricing row is put in editing mode so the sample shows that
                    // state.
                    if (i == 1) sis[i].IsEditing = true;
                    saleItems.Add(sis[i]);
                }
                SaleItems = new ListCollectionView(saleItems);
                currentSale = sale1;
                saleCharges = new ObservableCollection<SaleChargeVM>();
                saleCharges.Add(new SaleChargeVM(new SaleCharge(Guid.NewGuid(), default(int?), 1, 1, "Freight", 134.00m, true), sale1.SaleGuid.Value,chargeTypes));
                saleCharges.Add(new SaleChargeVM(new SaleCharge(Guid.NewGuid(), default(int?), 1, 2, "Royalties", 76.00m, false), sale1.SaleGuid.Value,chargeTypes));
                saleCharges.Add(new SaleChargeVM(new SaleCharge(Guid.NewGuid(), default(int?), 1, 3, "GST", 20.5m, false), sale1.SaleGuid.Value, chargeTypes));
                SaleCharges = new ListCollectionView(saleCharges);
                salePayments = new ObservableCollection<SalePaymentVM>();
                salePayments.Add(new SalePaymentVM(new SalePayment(1, 1, DateTime.Today.AddDays(-20), 1000, "half now", DateTimeOffset.Now), sale1.SaleGuid.Value));
                salePayments.Add(new SalePaymentVM(new SalePayment(default(int?), 1, DateTime.Today.AddDays(-10), 1000, "half now", DateTimeOffset.Now), sale1.SaleGuid.Value));
                salePayments.Add(new SalePaymentVM(new SalePayment(default(int?), 1, DateTime.Today.AddDays(-3), 20, "bit extra", DateTimeOffset.Now), sale1.SaleGuid.Value));
            }
            SalePayments = new ListCollectionView(salePayments);
        }
    }
}
