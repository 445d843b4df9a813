/*
 * Runs the form that opens a sale. StartANewSale resets the fields and loads the active customers
 * sorted by name. Open builds the sale's prime info, sends CreateSaleCommand and, on failure,
 * keeps the form open with the error in Message. On success it looks up the new sale id by guid,
 * publishes the accepted event on Opened and then true on Done. Cancel publishes false on Done,
 * and IsWorking disables both commands while a send is in progress.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Prism.Commands;
using GalviVan.UI;
using Yummy.App;
using Yummy.List;
using Yummy.Sales;
using Yummy.Types;

namespace ZensaRix.Shed
{
    /// <summary>
    /// Shed sheet that opens a new sale: pick the customer and fill purchase order, dates and
    /// comment; Open sends CreateSaleCommand and, once accepted, publishes the opened sale.
    /// Done tells whether a sale was opened (false on cancel).
    /// </summary>
    public class SaleOpenViewModel : NavigationViewModelBase
    {
        private readonly ICustomerQuery customerQuery;
        private readonly FarmAppSettings farmApp;
        private readonly IMessageStream messageStream;
        private readonly ISaleQuery saleQuery;
        private readonly Subject<SaleOpenedEvent> opened = new();
        /// <summary>
        /// Carries true after a sale is opened and false on cancel.
        /// </summary>
        private readonly Subject<bool> done = new();
        private Customer selectedCustomer;
        private string purchaseOrder, comment, message;
        private DateTime saleDate = DateTime.Today, deliveryDate = DateTime.Today;
        private bool isWorking;

        public SaleOpenViewModel() { }

        public SaleOpenViewModel(ICustomerQuery customerQuery, FarmAppSettings farmApp, IMessageStream messageStream, ISaleQuery saleQuery)
        {
            this.customerQuery = customerQuery;
            this.farmApp = farmApp;
            this.messageStream = messageStream;
            this.saleQuery = saleQuery;
            // Open needs a customer and no send in progress. SelectedCustomer and IsWorking both
            // re-raise this check.
            OpenCommand = new DelegateCommand(ExecuteOpen, () => SelectedCustomer != null && !IsWorking);
            CancelCommand = new DelegateCommand(() => done.OnNext(false), () => !IsWorking);
        }

        public ObservableCollection<Customer> Customers { get; } = new();
        public Customer SelectedCustomer { get => selectedCustomer; set { selectedCustomer = value; OnPropertyChanged(nameof(SelectedCustomer)); OpenCommand.RaiseCanExecuteChanged(); } }
        public string PurchaseOrder { get => purchaseOrder; set { purchaseOrder = value; OnPropertyChanged(nameof(PurchaseOrder)); } }
        public string Comment { get => comment; set { comment = value; OnPropertyChanged(nameof(Comment)); } }
        public DateTime SaleDate { get => saleDate; set { saleDate = value; OnPropertyChanged(nameof(SaleDate)); } }
        public DateTime DeliveryDate { get => deliveryDate; set { deliveryDate = value; OnPropertyChanged(nameof(DeliveryDate)); } }
        public string Message { get => message; private set { message = value; OnPropertyChanged(nameof(Message)); } }
        public bool IsWorking { get => isWorking; private set { isWorking = value; OnPropertyChanged(nameof(IsWorking)); OpenCommand.RaiseCanExecuteChanged(); CancelCommand.RaiseCanExecuteChanged(); } }

        public DelegateCommand OpenCommand { get; }
        public DelegateCommand CancelCommand { get; }

        public IObservable<SaleOpenedEvent> Opened => opened.AsObservable();
        public IObservable<bool> Done => done.AsObservable();

        /// <summary>Clears the form and loads the active customers.</summary>
        public async Task StartANewSale()
        {
            SelectedCustomer = null;
            // The chained assignment sets all three fields to null.
            PurchaseOrder = Comment = Message = null;
            SaleDate = DeliveryDate = DateTime.Today;
            Customers.Clear();
            // Only active customers are offered, in name order.
            foreach (var c in (await customerQuery.GetAllAsync()).Where(c => c.IsActive).OrderBy(c => c.Name)) Customers.Add(c);
        }

        private async void ExecuteOpen()
        {
            IsWorking = true;
            var c = SelectedCustomer;
            // The customer's default sale type is used, falling back to Sale.SaleTypeInvoice; the
            // user is the farm app's current user.
            var info = new SalePrimeInfo(0, Guid.NewGuid(), c.DefaultSaleTypeId ?? Sale.SaleTypeInvoice, farmApp.FarmUser.Username,
                c.CustomerId!.Value, null, PurchaseOrder, SaleDate, Comment, DeliveryDate);
            var cmd = new CreateSaleCommand(Guid.NewGuid(), info);
            var result = await messageStream.SendAsync(cmd);
            if (!result.Success)
            {
                Message = "Opening the sale failed: " + result.Message;
                IsWorking = false;
                return;
            }
            // The id is looked up by the guid in the info sent above. If the lookup fails, 0 is
            // passed to Accept.
            var saleId = await saleQuery.GetSaleIdAsync(info.SaleGuid);
            IsWorking = false;
            // Opened fires before Done, so a Done subscriber can rely on the opened event having
            // been published already.
            opened.OnNext(cmd.Accept(saleId.Success ? saleId.Result : 0));
            done.OnNext(true);
        }
    }
}
