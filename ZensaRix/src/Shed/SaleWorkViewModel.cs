/*
 * Drives the screen for one existing sale. Load takes a Sale and fills the punnet-type, cultivar
 * and customer caches once. It then resolves the customer and delivery customer and copies the
 * sale's fields into bindable properties, and raise() notifies them all and re-queries the
 * commands. Editing actions send an event or command through the IMessageStream and, for most of
 * them, apply the enveloped event to the held Sale so its tray count and pricing match the screen.
 * Several commands are gated on SaleGuid being non-null, which Clear relies on to disable them.
 * Posting runs as begin, fire or cancel, and deletion as begin then confirm.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Dorrafen.Report;
using Yummy.App;
using GalviVan.UI;
using Yummy.Contractors;
using Yummy.List;
using Yummy.Logging;
using Yummy.Packing;
using Yummy.Sales;
using Yummy.Types;
using ZensaRix.Printing;
using ZensaRix.Sales;

namespace ZensaRix.Shed
{
    /// <summary>
    /// Contains relational environment of one individual existing sale.
    /// </summary>
    public class SaleWorkViewModel : NavigationViewModelBase
    {
        /// <summary>
        /// Every event and command this page raises goes through here; where currentSale is
        /// updated, that happens only after SendAsync has been awaited.
        /// </summary>
        private readonly IMessageStream mediator;
        private readonly IPunnetTypeQuery punnetQuery;
        private readonly ICultivarQuery cultivarQuery;
        private readonly ICustomerQuery customerQuery;
        private readonly IContractorQuery contractorQuery;
        /// <summary>
        /// The three caches are created once and afterwards only cleared and refilled, never
        /// replaced. The references handed to AssignedPalletViewModel and SaleDisplayViewModel
        /// therefore keep pointing at the current contents.
        /// </summary>
        private readonly ObservableCollection<PunnetType> punnetTypeList;
        private readonly ObservableCollection<Cultivar> cultivarList;
        private readonly ObservableCollection<Customer> customerList;
        /// <summary>
        /// Fetched along with the caches in LoadLists and used only when building the printed
        /// delivery note.
        /// </summary>
        private Contractor primaryContractor;
        private readonly SaleNoteLocalGenerator saleNoteGenerator;
        /// <summary>
        /// Supplies the envelope for every event applied to currentSale, the reply-to address for
        /// emailed invoices and the organisation shown on the delivery note.
        /// </summary>
        private readonly FarmAppSettings farmApp;
        private readonly ILoggerFacade log;
        private readonly IAppConfig localUserConfig;

        private readonly Subject<Guid> confirmSubject = new Subject<Guid>();
        /// <summary>
        /// Emits null once a deletion has been sent; Done exposes it through AsObservable, so
        /// subscribers can listen but cannot push values.
        /// </summary>
        private readonly Subject<Guid?> doneSubject = new Subject<Guid?>();

        /// <summary>
        /// The Sale passed to Load. Events are applied to it, so its TrayCount and tray pricings
        /// reflect changes made on this page.
        /// </summary>
        private Sale currentSale;
        /// <summary>
        /// Always resolved by Load, which throws if the sale's customer is not in the cache.
        /// </summary>
        private Customer customer;
        /// <summary>
        /// Equals customer when the sale names no delivery customer, and is null when the named id
        /// is not in the cache.
        /// </summary>
        private Customer deliveryCustomer;
        private string saleType;
        /// <summary>
        /// The comment as last loaded or saved. CanSaveComment compares it with comment so that
        /// saving is offered only after an edit.
        /// </summary>
        private string originalComment;
        private string comment;
        private bool canPost;
        private bool isPosting;
        private bool isPosted;
        private bool isAddingPallet;
        private bool isDeleting;
        private string postMessage;
        private string majorMessage;
        private bool isLoading;
        private IEnumerable<TrayPricing> lineItems;


        #region constructors and callbacks

        /// <summary>
        /// Design-time constructor. No services are set and no commands are created, so only the
        /// flags below and the properties filled by makeTestSale carry data.
        /// </summary>
        public SaleWorkViewModel()
        {
            //dummy data
            isAddingPallet = true;
            CanPost = true;
            IsPosting = true;
            IsPosted = true;
            this.makeTestSale();
        }

        /// <summary>
        /// Set up all command actions and remember references for lists, etc
        /// </summary>
        public SaleWorkViewModel(
            IMessageStream mediator,
            IPunnetTypeQuery punnetQuery, ICultivarQuery cultivarQuery, ICustomerQuery customerQuery, IContractorQuery contractorQuery,
            FarmAppSettings farmApp,
            SaleNoteLocalGenerator saleNoteGenerator,
            IAppConfig localUserConfig,
            ILoggerFacade logger)
        {
            // don't forget to Clear empty form first, so controls are properly initialised
            // instead of Load()

            this.mediator = mediator;
            this.farmApp = farmApp;
            this.punnetQuery = punnetQuery;
            this.cultivarQuery = cultivarQuery;
            this.customerQuery = customerQuery;
            this.contractorQuery = contractorQuery;
            this.saleNoteGenerator = saleNoteGenerator;
            this.localUserConfig = localUserConfig;
            this.log = logger;
            // The caches start empty, and LoadLists fills them on the first Load because it checks
            // punnetTypeList.Count.
            this.punnetTypeList = new ObservableCollection<PunnetType>();
            this.cultivarList = new ObservableCollection<Cultivar>();
            this.customerList = new ObservableCollection<Customer>();

            this.Pallets = new ObservableCollection<AssignedPalletViewModel>();

            // Deletion takes two steps. BeginDeleteSaleCommand sets IsDeleting, which enables
            // DeleteSaleCommand, and the two predicates are mutually exclusive.
            this.BeginDeleteSaleCommand = new DelegateCommand(ExecuteBeginDeleteSale, CanBeginDeleteSale);
            this.DeleteSaleCommand = new DelegateCommand(ExecuteDeleteSale, CanDeleteSale);
            this.SaveCommentCommand = new DelegateCommand(ExecuteSaveComment, CanSaveComment);
            this.BeginConfirmSaleCommand = new DelegateCommand(ExecuteBeginConfirmSale, CanConfirmSale);
            // Cancel and Fire share CanFireConfirmSale, so both depend on PostMessage being empty.
            this.CancelConfirmSaleCommand = new DelegateCommand(ExecuteCancelConfirmSale, CanFireConfirmSale);
            this.FireConfirmSaleCommand = new DelegateCommand(ExecuteFireConfirmSale, CanFireConfirmSale);
            this.RemovePalletCommand = new DelegateCommand<AssignedPalletViewModel>(ExecuteRemovePallet, CanRemovePallet);
            // Print, choose printer and ship have no CanExecute predicate and are always enabled.
            this.PrintDeliveryNoteCommand = new DelegateCommand(ExecutePrintDeliveryNote);
            this.ChoosePrinterCommand = new DelegateCommand(ExecuteChoosePrinter);
            this.ShipSaleCommand = new DelegateCommand(ExecuteShipSale);
        }

        #endregion

        #region properties

        /// <summary>
        /// Null on a cleared form. The handlers then either return quietly, report false or throw,
        /// depending on the method.
        /// </summary>
        public Guid? SaleGuid { get; private set; }

        public int GrowerSaleId { get; private set; }

        /// <summary>
        /// Plain auto-properties like this one raise no notification of their own. Bindings see new
        /// values only when raise() runs at the end of Load or Clear.
        /// </summary>
        public string DisplayNumber { get; set; }

        public string Creator { get; set; }

        public DateTimeOffset? CreatedAt { get; private set; }

        public string Modifier { get; set; }

        public DateTimeOffset? ModifiedAt { get; private set; }

        /// <summary>
        /// Read-only text derived from SaleTypeId in Load and announced through raise().
        /// </summary>
        public string SaleType
        {
            get
            {
                return saleType;
            }
        }

        public string CustomerName { get; set; }

        public string DeliveryCustomerName { get; set; }

        public string PurchaseOrder { get; set; }

        public DateTime? SaleDate { get; set; }

        public DateTimeOffset? DatePosted { get; private set; }

        public string ConsignmentReference { get; private set; }

        public string Comment
        {
            get
            {
                return comment;
            }
            set
            {
                comment = value;
                // Re-queries saving on every change so the button follows the comparison with
                // originalComment.
                this.SaveCommentCommand.RaiseCanExecuteChanged();
            }
        }

        public DateTime? DeliveryDate { get; set; }

        public DateTimeOffset? DateShipped { get; private set; }

        /// <summary>
        /// Load replaces this collection rather than refilling it. Its setter is silent, so raise()
        /// reports the swap.
        /// </summary>
        public ObservableCollection<AssignedPalletViewModel> Pallets { get; private set; }

        /// <summary>
        /// Read back from the Sale after each pallet add or remove, not counted from Pallets.
        /// </summary>
        public int? TrayCount { get; private set; }

        /// <summary>
        /// True whenever the sale names a delivery customer, even if that id is not in the cached
        /// list.
        /// </summary>
        public bool HasDeliveryCustomer { get; private set; }

        public bool IsCentralCustomer { get; private set; }

        /// <summary>
        /// Holds the result of CanConfirmSale for binding. Setting IsPosting or IsPosted does not
        /// update it, so each caller recomputes it by hand.
        /// </summary>
        public bool CanPost
        {
            get
            {
                return canPost;
            }

            private set
            {
                this.canPost = value;
                this.OnPropertyChanged(nameof(CanPost));
            }
        }

        public bool IsPosting
        {
            get
            {
                return isPosting;
            }
            private set
            {
                this.isPosting = value;
                this.OnPropertyChanged(nameof(IsPosting));
            }
        }

        public bool IsPosted
        {
            get
            {
                return this.isPosted;
            }
            private set
            {
                this.isPosted = value;
                this.OnPropertyChanged(nameof(IsPosted));
            }
        }

        /// <summary>
        /// DateShipped is checked first, so a shipped sale reads "Shipped" whatever else holds.
        /// After Clear both values are null, which gives "-"; a loaded, unshipped sale gives
        /// "Unshipped".
        /// </summary>
        public string ShippedStatus
        {
            get 
            {
                if (this.DateShipped != null)
                {
                    return "Shipped";
                }
                if (this.SaleGuid == null)
                {
                    return "-";
                }
                return "Unshipped";
            }
        }
        public bool IsShipped
        {
            get
            {
                return this.DateShipped != null;
            }
        }

        public bool IsAddingPallet
        {
            get
            {
                return isAddingPallet;
            }
            set
            {
                this.isAddingPallet = value;
                this.OnPropertyChanged(nameof(IsAddingPallet));
            }
        }

        public bool IsDeleting
        {
            get
            {
                return isDeleting;
            }

            private set
            {
                isDeleting = value;
                this.OnPropertyChanged(nameof(IsDeleting));
            }
        }

        /// <summary>
        /// Read by the post action for the main customer's addresses; Load and Clear reset it to
        /// true.
        /// </summary>
        public bool CheckSendEmail { get; set; }

        /// <summary>
        /// Load and Clear reset it to false, so the delivery customer gets mail only when the user
        /// ticks it.
        /// </summary>
        public bool CheckSendEmailToDelivery { get; set; }

        public bool CheckPostToFresh { get; set; }

        /// <summary>
        /// Also acts as a state flag. An empty string enables Fire and Cancel, "." marks a post in
        /// progress, and other text reports email progress or failure. It is null from construction
        /// until Load or Clear runs.
        /// </summary>
        public string PostMessage
        {
            get
            {
                return postMessage;
            }

            set
            {
                this.postMessage = value;
                this.OnPropertyChanged(nameof(PostMessage));
            }
        }

        /// <summary>
        /// HasMajorMessage is computed from the same field, so it is notified here too.
        /// </summary>
        public string MajorMessage
        {
            get
            {
                return majorMessage;
            }

            set
            {
                this.majorMessage = value;
                this.OnPropertyChanged(nameof(MajorMessage));
                this.OnPropertyChanged(nameof(HasMajorMessage));
            }
        }

        /// <summary>
        /// Both null and "" count as no message.
        /// </summary>
        public bool HasMajorMessage
        {
            get
            {
                return !string.IsNullOrEmpty(this.majorMessage);
            }
        }

        /// <summary>
        /// True while Load or Refresh is fetching.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return isLoading;
            }
            set
            {
                this.isLoading = value;
                this.OnPropertyChanged(nameof(IsLoading));
            }
        }

        /// <summary>
        /// Null when there is no sale; otherwise holds the sorted array built by updateLineItems.
        /// </summary>
        public IEnumerable<TrayPricing> LineItems
        {
            get
            {
                return lineItems;
            }

            set
            {
                this.lineItems = value;
                this.OnPropertyChanged(nameof(LineItems));
            }
        }

        /// <summary>
        /// when command sending of sale for posting is issued.
        /// Waiting for preview to visually appear, so that
        /// we know the numbers and other details are up to date.
        /// </summary>
        public IObservable<Guid> StartConfirm
        {
            get
            {
                return confirmSubject.AsObservable();
            }
        }

        /// <summary>
        /// Will send a signal to the shell when the job is done.
        /// Sale has new sale id though. Guid distinguishes (if not null)
        /// </summary>
        public IObservable<Guid?> Done
        {
            get
            {
                return doneSubject.AsObservable();
            }
        }

        #endregion

        #region commands and handers

        public DelegateCommand BeginDeleteSaleCommand { get; private set; }
        public DelegateCommand DeleteSaleCommand { get; private set; }
        public DelegateCommand SaveCommentCommand { get; private set; }
        public DelegateCommand BeginConfirmSaleCommand { get; private set; }
        public DelegateCommand CancelConfirmSaleCommand { get; private set; }
        public DelegateCommand FireConfirmSaleCommand { get; private set; }
        public DelegateCommand<AssignedPalletViewModel> RemovePalletCommand { get; private set; }
        public DelegateCommand ChoosePrinterCommand { get; private set; }
        public DelegateCommand PrintDeliveryNoteCommand { get; private set; }
        public DelegateCommand ShipSaleCommand { get; private set; }

        /// <summary>
        /// First step of deleting. It only flips IsDeleting so the confirm command becomes
        /// available and the begin command greys out; nothing is sent yet.
        /// </summary>
        private void ExecuteBeginDeleteSale()
        {
            if (this.SaleGuid == null)
            {
                return;
            }

            // Both predicates read IsDeleting, so both commands must be re-queried after it
            // changes.
            this.IsDeleting = true;
            this.BeginDeleteSaleCommand.RaiseCanExecuteChanged();
            this.DeleteSaleCommand.RaiseCanExecuteChanged();
        }

        private async void ExecuteDeleteSale()
        {
            if (this.SaleGuid == null)
            {
                return;
            }
            // The event carries a new message id plus the sale's GUID and grower number. Unlike
            // the other edits, nothing is applied to currentSale afterwards.
            var msg = new SaleDeletedEvent(Guid.NewGuid(), this.SaleGuid, this.GrowerSaleId);
            this.BeginDeleteSaleCommand.RaiseCanExecuteChanged();
            this.DeleteSaleCommand.RaiseCanExecuteChanged();
            this.IsDeleting = false;
            await this.mediator.SendAsync(msg);
            // Null, rather than a Guid, signals that the sale is gone.
            this.doneSubject.OnNext(null);
        }

        /// <summary>
        /// For a loaded sale, Begin is enabled and Delete disabled; after Begin, IsDeleting
        /// reverses both.
        /// </summary>
        private bool CanBeginDeleteSale()
        {
            if (this.SaleGuid == null)
            {
                return false;
            }

            return !this.IsDeleting;
        }

        private bool CanDeleteSale()
        {
            if (this.SaleGuid == null)
            {
                return false;
            }

            return this.IsDeleting;
        }

        private async void ExecuteSaveComment()
        {
            if (this.SaleGuid == null)
            {
                return;
            }

            // The null check above lets SaleGuid be cast to Guid here.
            var msg = new SaleCommentChangedEvent(Guid.NewGuid(), (Guid)this.SaleGuid, this.Comment);
            await this.mediator.SendAsync(msg);

            // Applying the same message makes currentSale's comment match what was sent.
            this.currentSale.Apply(msg.Envelop(this.farmApp));
            // Moving the baseline makes CanSaveComment false until the text is edited again.
            this.originalComment = this.comment;

            this.SaveCommentCommand.RaiseCanExecuteChanged();
        }

        private bool CanSaveComment()
        {
            if (this.SaleGuid == null)
            {
                return false;
            }

            // Ordinal string equality. For example, loaded "abc" then edited to "abcd" gives true,
            // and edited back to "abc" gives false. A null comment that is typed into and then
            // emptied to "" also gives true, because null differs from "".
            if (this.originalComment == this.comment)
            {
                return false;
            }

            return true;
        }

        private void ExecuteBeginConfirmSale()
        {
            if (this.SaleGuid == null)
            {
                // Unlike the delete and comment handlers, a missing GUID here throws instead of
                // returning.
                throw new Exception("Can't confirm an old sale that has no GUID");
            }

            // Setting IsPosting first makes CanConfirmSale return false, so CanPost becomes false.
            this.IsPosting = true;
            this.CanPost = this.CanConfirmSale();
        }

        /// <summary>
        /// True only for a loaded sale that is not yet posted and not mid-post; it reads the
        /// backing fields directly.
        /// </summary>
        private bool CanConfirmSale()
        {
            return this.SaleGuid != null && !this.isPosted && !this.isPosting;
        }

        /// <summary>
        /// Returns to the not-posting state, which makes CanPost true again for an unposted sale.
        /// </summary>
        private void ExecuteCancelConfirmSale()
        {
            this.IsPosting = false;
            this.CanPost = this.CanConfirmSale();
            this.BeginConfirmSaleCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Perform the action now and send bigger/global
        /// message that it's done so that the shell can change panes etc. 
        /// We will probably emerge fresh from "Saved" state.
        /// </summary>
        private async void ExecuteFireConfirmSale()
        {
            // A non-empty PostMessage makes CanFireConfirmSale false, so re-querying Fire straight
            // away disables it until the post completes.
            this.PostMessage = ".";
            this.FireConfirmSaleCommand.RaiseCanExecuteChanged();

            if (this.SaleGuid == null)
            {
                this.PostMessage = "Can't. Old sale (no GUID)";
                return;
            }

            // The delivery customer gets mail only when the sale names one found in the list and
            // the box is ticked. Without a named one, deliveryCustomer is the main customer, and
            // mailing it would add the same addresses twice.
            bool sendToDelivery = this.HasDeliveryCustomer && this.CheckSendEmailToDelivery && this.deliveryCustomer != null;

            // Addresses from both customers are concatenated without removing duplicates.
            List<string> tos = new List<string>();
            List<string> ccs = new List<string>();
            List<string> bccs = new List<string>();

            // Replies go to the signed-in user's address.
            string replyTo = this.farmApp.YummyUser.Email;

            // The main customer's addresses are included only when its box is ticked.
            if (this.CheckSendEmail)
            {
                tos.AddRange(customer.GetEmailTos());
                ccs.AddRange(customer.GetEmailCcs());
                bccs.AddRange(customer.GetEmailBccs());
            }

            if (sendToDelivery)
            {
                tos.AddRange(deliveryCustomer.GetEmailTos());
                ccs.AddRange(deliveryCustomer.GetEmailCcs());
                bccs.AddRange(deliveryCustomer.GetEmailBccs());
            }

            // With no address in any list, emailing is skipped and the sale is posted directly.
            // For example, CheckSendEmail with 1 To and 1 Cc, plus a ticked delivery customer with
            // 2 Tos, gives 3 Tos and 1 Cc, so the invoice is sent.
            if (tos.Count + ccs.Count + bccs.Count > 0)
            {
                var command = new EmailInvoiceCommand(Guid.NewGuid(), (Guid)this.SaleGuid, tos.ToArray(), ccs.ToArray(), bccs.ToArray(), replyTo);
                this.PostMessage = "Emailing...";
                ResultMessage emailResult = await this.mediator.SendAsync(command);

                // On failure the method returns before posting, so DatePosted, IsPosted and
                // currentSale are unchanged and the failure text stays in PostMessage.
                if (!emailResult.Success)
                {
                    this.PostMessage = "Problem. " + emailResult.Message;
                    return;
                }
                else
                {
                    this.PostMessage = "OK";
                }
            }


            // The post time is taken locally and reused in the event, so the screen and the event
            // carry the same value.
            this.DatePosted = DateTimeOffset.Now;
            this.OnPropertyChanged(nameof(DatePosted));
            this.IsPosted = true;
            var msg = new SalePostedEvent(Guid.NewGuid(), (Guid)this.SaleGuid, (DateTimeOffset)this.DatePosted);
            await this.mediator.SendAsync(msg);
            this.currentSale.Apply(msg.Envelop(this.farmApp));

            // Clearing PostMessage re-enables Fire. IsPosted is now true, so CanConfirmSale and
            // CanPost stay false for this sale.
            this.PostMessage = "";
            this.IsPosting = false;
            this.CanPost = this.CanConfirmSale();
            this.BeginConfirmSaleCommand.RaiseCanExecuteChanged();
            this.FireConfirmSaleCommand.RaiseCanExecuteChanged();
        }

        private bool CanFireConfirmSale()
        {
            return this.PostMessage == "";
        }


        /// <summary>
        /// Returns false without sending anything for a null pallet, for one already listed here,
        /// or for one whose SaleGuid or SaleId is set. Returns true once the add event has been
        /// sent and applied.
        /// </summary>
        public async Task<bool> TryToAddPallet(Pallet pallet)
        {
            // Duplicates are matched by PalletGuid, not by reference.
            bool alreadyHasPallet = pallet != null && this.Pallets.Any(p => p.PalletGuid == pallet.PalletGuid);
            bool isAlreadyOnSale = pallet != null && (pallet.SaleGuid != null || pallet.SaleId != null);

            // (dis)"allowed":
            if (pallet == null || alreadyHasPallet || isAlreadyOnSale)
            {
                this.IsAddingPallet = false;
                return false;
            }

            // Stays true while the event is sent and applied, then drops back to false.
            this.IsAddingPallet = true;

            if (this.SaleGuid == null)
            {
                throw new Exception("Sorry this old MS Access sale can't handle it, or else there is something very wrong.");
            }

            var msg = new PalletAddedToSaleEvent(Guid.NewGuid(), (Guid)this.SaleGuid, pallet.PalletGuid, this.GrowerSaleId);
            await this.mediator.SendAsync(msg);
            // The pallet object is passed with the event, and TrayCount is then read back from
            // currentSale rather than summed here.
            this.currentSale.Apply(msg.Envelop(this.farmApp), pallet);
            this.TrayCount = this.currentSale.TrayCount;
            this.OnPropertyChanged(nameof(TrayCount));

            // The new row shares the cached punnet-type and cultivar lists with the existing rows.
            this.Pallets.Add(new AssignedPalletViewModel(pallet, this.punnetTypeList, this.cultivarList));
            this.updateLineItems();
            this.IsAddingPallet = false;
            return true;
        }

        private async void ExecuteRemovePallet(AssignedPalletViewModel pallet)
        {
            if (this.SaleGuid == null)
            {
                throw new Exception("Sorry this old MS Access sale can't handle it, or else there is something very wrong.");
            }

            // The Sale is updated before the row is removed, and TrayCount is again read from the
            // Sale.
            var msg = new PalletRemovedFromSaleEvent(Guid.NewGuid(), (Guid)this.SaleGuid, pallet.PalletGuid);
            await this.mediator.SendAsync(msg);
            this.currentSale.Apply(msg.Envelop(this.farmApp));
            this.TrayCount = this.currentSale.TrayCount;
            this.Pallets.Remove(pallet);
            this.updateLineItems();
            this.OnPropertyChanged(nameof(TrayCount));
        }

        /// <summary>
        /// Always enabled and never re-queried.
        /// </summary>
        private bool CanRemovePallet(AssignedPalletViewModel pallet)
        {
            return true;
        }

        private async void ExecutePrintDeliveryNote()
        {
            // The note is built from currentSale and the cached lookups, not from the bound
            // properties.
            var ssvm = SaleDisplayViewModel.FromSale(this.currentSale, this.farmApp.Org, this.primaryContractor, this.customer, this.deliveryCustomer,
                this.punnetTypeList, this.cultivarList);

            var printResult = await this.saleNoteGenerator.PrintAsync(ssvm);

            // A failure shows as MajorMessage for 5000 ms and is then cleared; a success shows
            // nothing.
            if (!printResult.Success)
            {
                this.MajorMessage = printResult.Message;
                await Task.Delay(5000);
                this.MajorMessage = "";
            }
        }

        private async void ExecuteChoosePrinter()
        {
            // A new RegularPrinter keyed "SalePrinter" is created per call with the local user
            // config and logger; this page keeps nothing from it.
            var printer = new RegularPrinter("SalePrinter", localUserConfig, log);
            await printer.ChoosePrinter();
        }

        /// <summary>
        /// Fire command for sale shipping. Update reference on Grid Pane (by itself), test for validity and go.
        /// </summary>
        private async void ExecuteShipSale()
        {
            if (this.SaleGuid == null)
            {
                return;
            }

            // The ship time is stamped locally, and its three dependent properties are notified
            // before the send, so the status reads Shipped while SendAsync is still awaited.
            var msg = new SaleShippedEvent(Guid.NewGuid(), (Guid)this.SaleGuid, DateTimeOffset.Now);
            this.DateShipped = msg.DateShipped;
            this.OnPropertyChanged(nameof(DateShipped));
            this.OnPropertyChanged(nameof(ShippedStatus));
            this.OnPropertyChanged(nameof(IsShipped));
            await this.mediator.SendAsync(msg);
            this.currentSale.Apply(msg.Envelop(this.farmApp));
        }

        #endregion

        #region various helpers

        /// <summary>
        /// Load lists with a pause to do so, then read info from the query result object and populate display fields.
        /// This previously ignored the list Pallets, and used ReloadPallets instead. No longer.
        /// Note that whole write cycle attempting to clear and refresh observable collections
        /// didn't work, so we are setting new instances instead.
        /// 
        /// Loading of full List databases should be kept separate out to the shell so that it's happening once,
        /// rather than going back and forth as we move - or worse - create new instances of every page that gets displayed.
        /// 
        /// Note: unlike ChooserSaleSearchViewModel, which instantiates page models for preview / posting thingo,
        /// we are not instantiating a new page model. Because the 'navigation' here is modifying the in-page state,
        /// rather than jumping to a complete new search-result state.
        /// 
        /// Also note that by default, when this function completes, IsLoading and IsAddingPallet are false.
        /// </summary>
        public async Task Load(Sale sale)
        {
            // currentSale is set first so updateLineItems, later in this method, has a Sale to
            // price.
            this.currentSale = sale;
            this.IsLoading = true;

            // cache
            await this.LoadLists();

            // Looks the customer up by CustomerId in the cached list. A missing customer throws
            // here, after IsLoading was set and before any field is copied.
            this.customer = customerList
                .Where(a => a.CustomerId == sale.CustomerId)
                .FirstOrDefault();

            if (this.customer == null)
            {
                throw new Exception($"Customer not found! {sale.CustomerId}");
            }

            // With no delivery customer named, the main customer stands in.
            this.deliveryCustomer = sale.DeliverToCustomer == null ? this.customer : customerList
                .Where(a => a.CustomerId == sale.DeliverToCustomer)
                .FirstOrDefault();

            this.SaleGuid = sale.SaleGuid;
            this.GrowerSaleId = sale.GrowerSaleId;
            this.DisplayNumber = sale.GrowerSaleId.ToString(); // shortcut needed for 'remove' and 'edit'?

            // but for display,
            this.Creator = sale.Creator;
            this.CreatedAt = sale.CreatedAt;
            this.Modifier = sale.Modifier;
            this.ModifiedAt = sale.ModifiedAt;
            // SaleTypeId 1 gives "Invoice"; any other value, such as 2, gives "Consignment".
            this.saleType = sale.SaleTypeId == 1 ? "Invoice" : "Consignment";
            this.CustomerName = sale.CustomerName; // should probably be fetched from cache instead, 
            this.IsCentralCustomer = customer.IsCentralCustomer; // (hence extra query above unnecessarily)
            this.DeliveryCustomerName = sale.DeliveryCustomerName; // should probably be fetched from cache instead, 
            // Based on whether the sale names a delivery customer, not on whether the lookup found
            // one.
            this.HasDeliveryCustomer = sale.DeliverToCustomer != null;

            this.PurchaseOrder = sale.PurchaseOrder;
            this.SaleDate = sale.SaleDate;
            this.DatePosted = sale.DatePosted;
            this.ConsignmentReference = sale.ConsignmentReference;

            // we will use ViewModel Admin and/or separate Comment command (not.. sale updated command!)
            this.comment = sale.Comment;
            // The field is set directly, bypassing the setter, so saving is re-queried only when
            // raise() runs.
            this.originalComment = this.comment;

            this.DeliveryDate = sale.DeliveryDate;
            this.DateShipped = sale.DateShipped;
            this.TrayCount = sale.TrayCount; // not be confused with Pallets.Count which is of course the same, irl

            this.Pallets.Clear(); // good practice
            // A new instance is swapped in; clearing the old one first empties any view still
            // bound to it.
            this.Pallets = new ObservableCollection<AssignedPalletViewModel>(
                sale.Pallets.Select(p => new AssignedPalletViewModel(p, this.punnetTypeList, this.cultivarList)));

            // Runs after Pallets and the caches are ready, since pricing uses both.
            this.updateLineItems();

            // handled by command.raising. Actual value here:
            this.IsPosting = false;
            // A sale counts as posted whenever it has a DatePosted.
            this.IsPosted = sale.DatePosted != null;
            this.CanPost = this.CanConfirmSale(); // NOT INTERNAL to repair CanExecuteChange! (related?)

            // handled by command.raising. Actual value here:
            this.IsAddingPallet = false;
            // Resets the two-step delete so a newly loaded sale starts at the begin step.
            this.IsDeleting = false;

            // TUTORIAL recommended, but necessary?
            this.CheckSendEmail = true;
            this.CheckSendEmailToDelivery = false;
            this.CheckPostToFresh = true;
            // An empty PostMessage lets Fire and Cancel be enabled once raise() re-queries them.
            this.PostMessage = "";

            // reveal page contents (selectively by IsLoading listener?)
            this.IsLoading = false;

            // Raised last so every field above is notified together.
            this.raise();
        }

        /// <summary>
        /// Fills the caches and the primary contractor only when forced or when punnetTypeList is
        /// empty. If the punnet query returns no rows, every Load queries again.
        /// </summary>
        private async Task LoadLists(bool reload = false)
        {
            if (reload || this.punnetTypeList.Count == 0)
            {
                //wipe them (in case of reload), no need to do it all the time, obviously.
                this.punnetTypeList.Clear();
                this.cultivarList.Clear();
                this.customerList.Clear();

                // The queries run one after another. Results are added into the existing
                // collections instead of assigning new ones, which the readonly fields require.
                IEnumerable<PunnetType> punnetTypes = await this.punnetQuery.GetAllAsync();
                IEnumerable<Cultivar> cultivars = await this.cultivarQuery.GetAllAsync();
                IEnumerable<Customer> customers = await this.customerQuery.GetAllAsync();

                punnetTypes.ToList().ForEach(a => this.punnetTypeList.Add(a));
                cultivars.ToList().ForEach(a => this.cultivarList.Add(a));
                customers.ToList().ForEach(a => this.customerList.Add(a));

                this.primaryContractor = await this.contractorQuery.GetPrimaryCompanyAsync();
            }
        }

        /// <summary>
        /// Forces the caches to reload but does not re-resolve the customers, Pallets or LineItems;
        /// those change only on the next Load.
        /// </summary>
        public async Task Refresh()
        {
            this.IsLoading = true;
            await LoadLists(true);
            this.IsLoading = false;
        }

        /// <summary>
        /// Loading of clear form
        /// </summary>
        public void Clear()
        {
            // null is used here, so checks against null stop actions on the empty form.
            this.SaleGuid = null;
            // As in Load, values go into fields or silent auto-properties, and raise() at the end
            // sends the notifications.
            this.DisplayNumber = "";
            this.Creator = "";
            this.CreatedAt = null;
            this.Modifier = null;
            this.ModifiedAt = null;
            this.saleType = "";
            this.CustomerName = "";
            this.IsCentralCustomer = false;
            this.PurchaseOrder = "";
            this.SaleDate = null;
            this.DatePosted = null;
            this.CanPost = false;
            this.IsPosted = false;
            this.IsPosting = false;
            this.ConsignmentReference = "";
            // Goes through the setter, which re-queries saving; with SaleGuid null, saving stays
            // disabled.
            this.Comment = "";
            this.DeliveryDate = null;
            this.DateShipped = null;
            this.TrayCount = null;
            // Cleared in place here, whereas Load swaps in a new collection.
            this.Pallets.Clear();
            this.IsAddingPallet = false;
            this.IsDeleting = false;

            // TUTORIAL recommended, but necessary?
            this.CheckSendEmail = true;
            this.CheckSendEmailToDelivery = false;
            this.CheckPostToFresh = true;
            this.PostMessage = "";

            // reveal page contents (selectively by IsLoading listener?)
            this.IsLoading = false;

            this.raise();
        }

        /// <summary>
        /// Notifies the bound properties that lack their own notification, plus a few that have it.
        /// It re-queries the six commands whose predicates read SaleGuid, IsPosting, IsPosted,
        /// IsDeleting, PostMessage or the comment; RemovePalletCommand and the unguarded commands
        /// are left out.
        /// </summary>
        private void raise()
        {
            // better approach: fire one overriden OnPropertyChanged event? below just as good for now.
            this.OnPropertyChanged(nameof(DisplayNumber));
            this.OnPropertyChanged(nameof(Creator));
            this.OnPropertyChanged(nameof(CreatedAt));
            this.OnPropertyChanged(nameof(Modifier));
            this.OnPropertyChanged(nameof(ModifiedAt));
            this.OnPropertyChanged(nameof(SaleType));
            this.OnPropertyChanged(nameof(CustomerName));
            this.OnPropertyChanged(nameof(IsCentralCustomer));
            this.OnPropertyChanged(nameof(DeliveryCustomerName));
            this.OnPropertyChanged(nameof(HasDeliveryCustomer));
            this.OnPropertyChanged(nameof(PurchaseOrder));
            this.OnPropertyChanged(nameof(SaleDate));
            this.OnPropertyChanged(nameof(DatePosted));
            this.OnPropertyChanged(nameof(IsPosted));
            this.OnPropertyChanged(nameof(IsPosting));
            this.OnPropertyChanged(nameof(CanPost));
            this.OnPropertyChanged(nameof(ConsignmentReference));
            this.OnPropertyChanged(nameof(Comment));
            this.OnPropertyChanged(nameof(DeliveryDate));
            this.OnPropertyChanged(nameof(DateShipped));
            this.OnPropertyChanged(nameof(IsShipped));
            this.OnPropertyChanged(nameof(ShippedStatus));
            this.OnPropertyChanged(nameof(Pallets));
            this.OnPropertyChanged(nameof(TrayCount));
            this.OnPropertyChanged(nameof(CheckSendEmail));
            this.OnPropertyChanged(nameof(CheckSendEmailToDelivery));
            this.OnPropertyChanged(nameof(CheckPostToFresh));

            this.BeginConfirmSaleCommand.RaiseCanExecuteChanged();
            this.CancelConfirmSaleCommand.RaiseCanExecuteChanged();
            this.FireConfirmSaleCommand.RaiseCanExecuteChanged();
            this.BeginDeleteSaleCommand.RaiseCanExecuteChanged();
            this.DeleteSaleCommand.RaiseCanExecuteChanged();
            this.SaveCommentCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Prices currentSale's trays against the cached punnet types and cultivars, then sorts
        /// them for display.
        /// </summary>
        private void updateLineItems()
        {
            // Guid.Empty is treated here as "no sale", and the line items are cleared instead of
            // priced.
            if (this.currentSale == null || this.SaleGuid == Guid.Empty)
            {
                this.LineItems = null;
                return;
            }
            // Sorts by tray type, cultivar, grade, size and then price, with a missing price
            // counted as 0. Two rows that match on everything but price, one null and one 18, list
            // the null one first.
            var arr = this.currentSale.GetTrayPricings(this.punnetTypeList.ToList(), this.cultivarList.ToList())
                .OrderBy(a => a.TrayType)
                .ThenBy(b => b.Cultivar)
                .ThenBy(c => c.Grade)
                .ThenBy(d => d.Size)
                .ThenBy(e => e.TrayPrice ?? 0)
                .ToArray(); 
            this.LineItems = arr; // grouping works differently, again.
        }

        /// <summary>
        /// populate lists with synthetic/test data
        /// </summary>
        private void makeTestSale()
        {
            // Only display properties are filled. currentSale, SaleGuid and the caches stay unset,
            // so LineItems stays null and the rows use the local pts and cults lists.
            var trayPrice = 18;
            var saleGuid = Guid.NewGuid();

            List<PunnetType> pts = new List<PunnetType>()
            {
                new PunnetType(1, "250g Lidded", "250L", 250, 15, false, 1, 0, "T15", "250L", false, "Punnet", "Tray", "S"),
                new PunnetType(2, "500g Lidded", "500L", 500, 8, false, 1, 0, "T08", "500L", false, "Punnet", "Tray", "S")
            };

            List<Cultivar> cults = new List<Cultivar>();
            var cid1 = Guid.NewGuid();
            var cid2 = Guid.NewGuid();
            cults.Add(new Cultivar(cid1, 1, "Festival", "ooh", "STFE", "S", false));
            cults.Add(new Cultivar(cid2, 2, "Splendor", "ooh", "STSP", "S", false));

            var trays1 = new PalletTray[]
            {
                new PalletTray(1, Guid.NewGuid(), 1, cid1, "L",   "Firsts",   132, 31.0m, trayPrice),
            };
            var trays2 = new PalletTray[]
            {
                new PalletTray(10, Guid.NewGuid(), 1, cid2, "XXL", "Firsts", 132, 32m, trayPrice)
            };
            var trays3 = new PalletTray[]
            {
                new PalletTray(20, Guid.NewGuid(), 1, cid2, "XXL", "Firsts", 78, null, trayPrice),
                new PalletTray(20, Guid.NewGuid(), 1, cid2, "L", "Firsts", 18, null, trayPrice),
                new PalletTray(20, Guid.NewGuid(), 1, cid1, "XXL", "Firsts", 36, null, trayPrice)
            };
            var trays4 = new PalletTray[]
            {
                new PalletTray(10, Guid.NewGuid(), 2, cid2, "MIX", "Seconds", 32, null, trayPrice),
                new PalletTray(10, Guid.NewGuid(), 2, cid1, "MIX", "Seconds", 100, null, trayPrice)
            };

            // Every pallet carries saleGuid, tying it to the synthetic sale.
            List<Pallet> pals = new List<Pallet>();
            pals.Add(new Pallet(20001, 3201, Guid.NewGuid(), DateTimeOffset.Now.AddHours(1.4), "DEV-PACK", "packer1", null, saleGuid, "yummyfarm", DateTime.Today, null, null, null, null, trays1));
            pals.Add(new Pallet(20002, 3202, Guid.NewGuid(), DateTimeOffset.Now.AddHours(1.8), "DEV-PACK", "packer1", null, saleGuid, "yummyfarm", DateTime.Today, null, null, null, null, trays2));
            pals.Add(new Pallet(20003, 3203, Guid.NewGuid(), DateTimeOffset.Now.AddHours(2.1), "DEV-PACK", "packer1", null, saleGuid, "yummyfarm", DateTime.Today, null, null, null, null, trays3));
            pals.Add(new Pallet(20003, 3203, Guid.NewGuid(), DateTimeOffset.Now.AddHours(2.9), "DEV-PACK", "packer1", null, saleGuid, "yummyfarm", DateTime.Today, null, null, null, null, trays4));

            List<SaleCharge> sc = new List<SaleCharge>();
            Sale sale = new Sale("yummyfarm", -1, saleGuid, DateTimeOffset.Now, DateTimeOffset.Now, "devuser", "devuser", 1, 1, "OOOOMARKETOOA", DateTime.Now, null, "123", pals.ToArray(), "Market Central", DateTime.Today, null, null, null, false, sc.ToArray(), null, null, null, new SalePayment[0], null);

            // Copies only a subset of the sale's fields; the rest keep their defaults.
            this.DisplayNumber = sale.GrowerSaleId.ToString();
            this.Creator = sale.Creator;
            this.SaleDate = sale.SaleDate;
            this.DeliveryDate = sale.DeliveryDate;
            this.Pallets = new ObservableCollection<AssignedPalletViewModel>(
                sale.Pallets.Select(p => new AssignedPalletViewModel(p, pts, cults))
            );
            this.DateShipped = sale.DateShipped;
            this.IsPosted = sale.DatePosted != null;
            // Set by hand so the delivery-customer part of the layout shows in design mode.
            this.HasDeliveryCustomer = true;
            this.DeliveryCustomerName = "Orchard Blah Blah Pty Ltd";
        }

        #endregion
    }
}
