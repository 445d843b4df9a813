/*
 * Serves sale reads from a local data store and an in-memory store, and keeps both up to date by
 * consuming sale and pallet events. Reads go through the base query or the memory store. They then
 * fill in customer and delivery-customer names from a customer list that is loaded once and
 * cached. Each event handler looks for the sale in the memory store first, by GUID or numeric id,
 * and falls back to the data store. It then applies the event to the sale and writes the sale
 * back. Looking up the numeric id for a GUID is passed straight to the web query.
 */
using Yummy.Packing;
using Yummy.Types;
using Yummy.Sales;
using GalviVan.DataStore;
using GalviVan.Packing;
using Yummy.List;

namespace GalviVan.Sales;

/// <summary>
/// Handlers that match on GUID scan every sale in the memory store with GetAll, so their cost grows
/// with the number of sales held there.
/// </summary>
public class SaleLocalQuery : SeriousLocalQuery<Sale, int>,
    ISaleQuery,
    IAsyncMessageConsumer<SaleOpenedEvent>,
    IAsyncMessageConsumer<SaleDeletedEvent>,
    IAsyncMessageConsumer<SaleInfoChangedEvent>,
    IAsyncMessageConsumer<SaleCommentChangedEvent>,
    IAsyncMessageConsumer<SaleShippedEvent>,
    IAsyncMessageConsumer<SalePostedEvent>,
    IAsyncMessageConsumer<PalletAddedToSaleEvent>,
    IAsyncMessageConsumer<PalletFixedEvent>,
    IAsyncMessageConsumer<PalletRemovedFromSaleEvent>,
    IAsyncMessageConsumer<SaleTraysPricedEvent>,
    IAsyncMessageConsumer<SaleChargeAddedEvent>,
    IAsyncMessageConsumer<SaleChargeDeletedEvent>,
    IAsyncMessageConsumer<SalePaymentAddedEvent>,
    IAsyncMessageConsumer<SalePaymentDeletedEvent>
{
    private readonly SaleWebQuery webQuery;
    private readonly SaleMemoryStore mstore;
    private readonly SaleDataStore dstore;
    private readonly PalletLocalQuery palletQuery;
    private readonly ICustomerQuery customerQuery;

    /// <summary>
    /// Stays null until the first naming call loads it. Nothing in this class reloads it, so
    /// customers added later get no name from this instance.
    /// </summary>
    private IEnumerable<Customer> customers;

    /// <summary>
    /// The data store and memory store go to the base query and are also kept here under their
    /// concrete types for the handlers.
    /// </summary>
    public SaleLocalQuery(SaleDataStore datastore, SaleWebQuery webQuery, SaleMemoryStore memstore, PalletLocalQuery palletQuery, ICustomerQuery customerQuery) : base(datastore, memstore)
    {
        this.webQuery = webQuery;
        mstore = memstore;
        dstore = datastore;
        this.palletQuery = palletQuery;
        this.customerQuery = customerQuery;
    }

    /// <summary>
    /// Covers the span from this season's start date to the next season's start date. It reads only
    /// the data store and does not touch the memory store.
    /// </summary>
    public async Task<IEnumerable<Sale>> GetSeasonAsync(YummySeason season)
    {
        var result = await datastore.GetPeriodAsync(season.SeasonStartDate, season.GetNextSeason().SeasonStartDate);
        await nameCustomers(result);
        return result;
    }

    /// <summary>
    /// initMemstore is awaited before the search, which runs over the memory store only.
    /// </summary>
    public async Task<IEnumerable<Sale>> SearchAsync(string searchString)
    {
        await initMemstore();
        var result = mstore.Search(searchString);
        await nameCustomers(result);
        return result;
    }

    /// <summary>
    /// Counts matching sales in the memory store and gives zero when the customer has none.
    /// </summary>
    public async Task<int> GetCustomerSaleCountAsync(int customerId)
    {
        await initMemstore();
        return memstore.GetAll().Count(s => s.CustomerId == customerId);
    }

    /// <summary>
    /// No local lookup is made. The web query's result, success or failure, is returned as is.
    /// </summary>
    public Task<ResultMessage<int>> GetSaleIdAsync(Guid saleGuid)
    {
        return webQuery.GetSaleIdAsync(saleGuid);
    }

    /// <summary>
    /// Each override takes the base result and names its customers. The names are set on the
    /// returned Sale objects themselves.
    /// </summary>
    public override async Task<IEnumerable<Sale>> GetAllAsync()
    {
        var result = await base.GetAllAsync();
        await nameCustomers(result);
        return result;
    }

    public override async Task<IEnumerable<Sale>> GetPeriodAsync(DateTimeOffset start, DateTimeOffset end, int? employeeId = null)
    {
        var result = await base.GetPeriodAsync(start, end, employeeId);
        await nameCustomers(result);
        return result;
    }

    public override async Task<IEnumerable<Sale>> GetSinceAsync(DateTimeOffset since, int? employeeId = null)
    {
        var result = await base.GetSinceAsync(since, employeeId);
        await nameCustomers(result);
        return result;
    }

    /// <summary>
    /// Does not call initMemstore. It tries the memory store, then the data store, and returns null
    /// if neither has the sale.
    /// </summary>
    public async Task<Sale?> GetSaleAsync(int saleId)
    {
        var s = mstore.Get(saleId);
        if (s is null)
        {
            s = await dstore.Get(saleId);
        }

        return s;
    }

    /// <summary>
    /// The customer list is fetched on the first call only. Later calls reuse it for every sale
    /// passed in.
    /// </summary>
    private async Task nameCustomers(IEnumerable<Sale> sales)
    {
        if (customers is null)
        {
            customers = await customerQuery.GetAllAsync();
        }

        foreach (var sale in sales)
        {
            nameCustomer(sale);
        }
    }

    /// <summary>
    /// A customer id with no match in the list gives a null name, which is passed on as is. For
    /// example, with customers 7 and 8 loaded, a sale for customer 7 delivered to customer 9 gets
    /// customer 7's name and a null delivery-customer name.
    /// </summary>
    private void nameCustomer(Sale s)
    {
        var name = customers
            .Where(c => c.CustomerId == s.CustomerId)
            .Select(c => c.Name)
            .FirstOrDefault();

        s.ApplyCustomerName(name);

        var deliveryCustomerName = customers
            .Where(c => c.CustomerId == s.DeliverToCustomer)
            .Select(c => c.Name)
            .FirstOrDefault();

        s.ApplyDeliveryCustomerName(deliveryCustomerName);
    }

    public async Task ConsumeAsync(IEnvelope<SaleOpenedEvent> message)
    {
        await initMemstore();

        var cmd = message.TBody;
        var i = cmd.Info;
        // Created and modified times are both set to the message time, and both usernames to the
        // message user. Pallets, charges and payments start as empty arrays, and fields the
        // opening event does not carry are left null.
        var sale = new Sale(message.OrgCode, i.SaleId,
            i.SaleGuid, message.Time, message.Time,
            message.Username, message.Username,
            i.SaleTypeId, i.CustomerId, i.PurchaseOrder, i.SaleDate, null, null, new Pallet[] { },
            i.Comment, i.DeliveryDate, null, null, null, null, new SaleCharge[] { },
            null, null, null, new SalePayment[] { }, null);

        // The sale is inserted into the data store before it is added to the memory store.
        await dstore.InsertManyAsync([sale]);
        mstore.AddOrUpdate(sale);
    }

    /// <summary>
    /// Looks the sale up by numeric id, memory store first, so that the data store removal has the
    /// Sale object it needs.
    /// </summary>
    public async Task ConsumeAsync(IEnvelope<SaleDeletedEvent> message)
    {
        await initMemstore();

        var cmd = message.TBody;
        var sale = mstore.Get(cmd.SaleId);

        if (sale is null)
        {
            sale = await dstore.Get(cmd.SaleId);
        }

        memstore.Delete(cmd.SaleId);
        await dstore.RemoveAsync(sale);
    }

    public async Task ConsumeAsync(IEnvelope<SaleInfoChangedEvent> message)
    {
        await initMemstore();
        var cmd = message.TBody;
        var sale = mstore.Get(cmd.Info.SaleId);
        if (sale is null)
        {
            sale = await dstore.Get(cmd.Info.SaleId);
        }

        // The event is applied to whichever copy was found, and that copy is written to the data
        // store.
        sale.Apply(message);
        await dstore.UpdateAsync(sale);
        // Looks the sale up again in the memory store by id and applies the event to it too, when
        // the memory store holds it.
        var ms = mstore.Get(cmd.Info.SaleId);
        if (ms is not null)
        {
            ms.Apply(message);
        }
        
    }

    public async Task ConsumeAsync(IEnvelope<SaleCommentChangedEvent> message)
    {
        await initMemstore();
        var cmd = message.TBody;
        // Matches on GUID, not on the numeric id.
        var sale = mstore.GetAll().FirstOrDefault(a => a.SaleGuid == cmd.SaleGuid);

        if(sale is null)
        {
            sale = await dstore.Get(cmd.SaleGuid);
        }

        if(sale is null)
        {
            // Thrown when neither store holds a sale with this GUID.
            throw new Exception("sorry I can't handle this");
        }

        sale.Apply(message);
        await dstore.UpdateAsync(sale);
        
        // The memory store is looked up here by GrowerSaleId, the numeric id of the sale found
        // above.
        var ms = mstore.Get(sale.GrowerSaleId);
        if (ms is not null)
        {
            ms.Apply(message);
        }
        
    }

    /// <summary>
    /// Checks the message, its body, both stores, the sale and the sale's GUID, and throws on the
    /// first one that is null.
    /// </summary>
    public async Task ConsumeAsync(IEnvelope<SaleShippedEvent> message)
    {
        await initMemstore();
        if(message == null)
        {
            throw new ArgumentNullException(nameof(message));
        }

        var cmd = message.TBody;
        if(cmd == null)
        {
            throw new NullReferenceException("cmd is null");
        }

        var saleGuid = cmd.SaleGuid;

        if (dstore is null)
        {
            throw new NullReferenceException("store is null");
        }

        if (mstore is null)
        {
            throw new NullReferenceException("memStore is null");
        }

        var sale = mstore.GetAll().FirstOrDefault(a => a.SaleGuid == cmd.SaleGuid);

        if(sale is null)
        {
            sale = await dstore.Get(cmd.SaleGuid);

        }

        if (sale is null)
        {
            throw new NullReferenceException("sale is null");
        }

        if(sale.SaleGuid is null)
        {
            throw new Exception("sale.SaleGuid has no value");
        }

        sale.Apply(message);

        // Unlike the charge, payment and pallet handlers, this one writes the updated sale to both
        // the data store and the memory store.
        await dstore.UpdateAsync(sale);
        mstore.AddOrUpdate(sale);
    }

    /// <summary>
    /// Follows the same steps as the shipped handler, except that it does not check the sale's
    /// GUID.
    /// </summary>
    public async Task ConsumeAsync(IEnvelope<SalePostedEvent> message)
    {
        await initMemstore();
        if (message == null)
        {
            throw new ArgumentNullException(nameof(message));
        }

        var cmd = message.TBody;
        if (cmd == null)
        {
            throw new NullReferenceException("cmd is null");
        }

        var saleGuid = cmd.SaleGuid;

        if (dstore is null)
        {
            throw new NullReferenceException("store is null");
        }

        if (mstore is null)
        {
            throw new NullReferenceException("memStore is null");
        }

        var sale = mstore.GetAll().FirstOrDefault(a => a.SaleGuid == cmd.SaleGuid);

        if (sale is null)
        {
            sale = await dstore.Get(cmd.SaleGuid);

        }

        if (sale is null)
        {
            throw new NullReferenceException("sale is null");
        }

        sale.Apply(message);

        await dstore.UpdateAsync(sale);
        mstore.AddOrUpdate(sale);
    }

    /// <summary>
    /// Needs both the sale and the pallet to exist, and throws if either one is missing.
    /// </summary>
    public async Task ConsumeAsync(IEnvelope<PalletAddedToSaleEvent> message)
    {
        await initMemstore();
        var cmd = message.TBody;
        var sale = mstore.GetAll().FirstOrDefault(a => a.SaleGuid == cmd.SaleGuid);
        if(sale is null)
        {
            sale = await dstore.Get(cmd.SaleGuid);
        }

        if(sale is null)
        {
            throw new Exception("Sale is null PalletAddedToSaleEvent");
        }

        // The pallet is found through the pallet query by its own GUID and passed to Apply along
        // with the event.
        var pallet = await palletQuery.GetAsync(cmd.PalletGuid);
        if(pallet is null)
        {
            throw new Exception("Pallet is null PalletAddedToSaleEvent");
        }
        sale.Apply(message, pallet);
        await dstore.UpdateAsync(sale);
    }

    /// <summary>
    /// Does not call initMemstore, so it searches the memory store in whatever state it is in.
    /// </summary>
    public async Task ConsumeAsync(IEnvelope<PalletFixedEvent> message)
    {
        var cmd = message.TBody;
        
        if(cmd.SaleGuid is null)
        {
            // the palette isn't on the sale yet
            return;
        }

        var sale = mstore.GetAll().FirstOrDefault(a => a.SaleGuid == cmd.SaleGuid);

        if(sale is null)
        {
            // The cast cannot fail here, because the null case has already returned.
            sale = await dstore.Get((Guid) cmd.SaleGuid);
        }
        
        if(sale is null)
        {
            throw new Exception("Sale is null PalletFixedEvent");
        }

        sale.Apply(message);
        await dstore.UpdateAsync(sale);
    }

    /// <summary>
    /// This handler and the ones after it do not call initMemstore. They write the updated sale to
    /// the data store only.
    /// </summary>
    public async Task ConsumeAsync(IEnvelope<PalletRemovedFromSaleEvent> message)
    {
        var cmd = message.TBody;
        var sale = mstore.GetAll().FirstOrDefault(a => a.SaleGuid == cmd.SaleGuid);
        if (sale is null)
        {
            sale = await dstore.Get(cmd.SaleGuid);
        }

        if (sale is null)
        {
            throw new Exception("Sale is null PalletAddedToSaleEvent");
        }

        sale.Apply(message);
        await dstore.UpdateAsync(sale);
    }

    /// <summary>
    /// Same lookup as above. It throws when the sale is in neither store, then applies the event
    /// and saves the sale.
    /// </summary>
    public async Task ConsumeAsync(IEnvelope<SaleTraysPricedEvent> message)
    {
        var cmd = message.TBody;
        var sale = mstore.GetAll().FirstOrDefault(a => a.SaleGuid == cmd.SaleGuid);
        if (sale is null)
        {
            sale = await dstore.Get(cmd.SaleGuid);
        }

        if (sale is null)
        {
            throw new Exception("Sale is null SaleTraysPricedEvent");
        }

        sale.Apply(message);
        await dstore.UpdateAsync(sale);
    }

    /// <summary>
    /// Same lookup and save pattern, for a charge added to the sale.
    /// </summary>
    public async Task ConsumeAsync(IEnvelope<SaleChargeAddedEvent> message)
    {
        var cmd = message.TBody;
        var sale = mstore.GetAll().FirstOrDefault(a => a.SaleGuid == cmd.SaleGuid);
        if (sale is null)
        {
            sale = await dstore.Get(cmd.SaleGuid);
        }

        if (sale is null)
        {
            throw new Exception("Sale is null SaleChargeAddedEvent");
        }

        sale.Apply(message);
        await dstore.UpdateAsync(sale);
    }

    /// <summary>
    /// Same lookup and save pattern, for a charge deleted from the sale.
    /// </summary>
    public async Task ConsumeAsync(IEnvelope<SaleChargeDeletedEvent> message)
    {
        var cmd = message.TBody;
        var sale = mstore.GetAll().FirstOrDefault(a => a.SaleGuid == cmd.SaleGuid);
        if (sale is null)
        {
            sale = await dstore.Get(cmd.SaleGuid);
        }

        if (sale is null)
        {
            throw new Exception("Sale is null SaleChargeDeletedEvent");
        }

        sale.Apply(message);
        await dstore.UpdateAsync(sale);
    }

    /// <summary>
    /// Same lookup and save pattern, for a payment added to the sale.
    /// </summary>
    public async Task ConsumeAsync(IEnvelope<SalePaymentAddedEvent> message)
    {
        var cmd = message.TBody;
        var sale = mstore.GetAll().FirstOrDefault(a => a.SaleGuid == cmd.SaleGuid);
        if (sale is null)
        {
            sale = await dstore.Get(cmd.SaleGuid);
        }

        if (sale is null)
        {
            throw new Exception("Sale is null SalePaymentAddedEvent");
        }

        sale.Apply(message);
        await dstore.UpdateAsync(sale);
    }

    /// <summary>
    /// Same lookup and save pattern, for a payment deleted from the sale.
    /// </summary>
    public async Task ConsumeAsync(IEnvelope<SalePaymentDeletedEvent> message)
    {
        var cmd = message.TBody;
        var sale = mstore.GetAll().FirstOrDefault(a => a.SaleGuid == cmd.SaleGuid);
        if (sale is null)
        {
            sale = await dstore.Get(cmd.SaleGuid);
        }

        if (sale is null)
        {
            throw new Exception("Sale is null SalePaymentDeletedEvent");
        }

        sale.Apply(message);
        await dstore.UpdateAsync(sale);
    }
}
