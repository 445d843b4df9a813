/*
 * Maps sales between the Sale type and a flat SaleProto snapshot, whose sale amount is computed
 * from the line prices of its pallet trays, and converts a 4-byte big-endian length prefix to and
 * from an int. It also prices groups of trays: TrayPricing totals the tray counts of a group and
 * multiplies them by one price. TrayPricingVM wraps one TrayPricing for the UI. When price text
 * typed into TrayPricingVM changes the price, it builds a SaleTraysPricedEvent, applies it to the
 * group and every tray in it, and then publishes the event through a Reactive subject.
 * Property-change notifications are raised last, so the UI reads the new line total.
 */
using Yummy.Packing;
using System.Reactive.Linq;
using Yummy.Types;

namespace Yummy.Sales
{
    /// <summary>
    /// Snapshot of a sale with settable-only-here properties; pallets are held in a private list,
    /// so callers cannot add or remove them after construction.
    /// </summary>
    public class SaleProto
    {
        public string GrowerCode { get; private set; }
        public int GrowerSaleId { get; private set; }
        public Guid? SaleGuid { get; private set; }
        public DateTimeOffset CreatedAt { get; private set; }
        public DateTimeOffset ModifiedAt { get; private set; }
        public string Creator { get; private set; }
        public string Modifier { get; private set; }
        public int SaleTypeId { get; private set; }
        public int CustomerId { get; private set; }
        public string? PurchaseOrder { get; private set; }
        public DateTime SaleDate { get; private set; }
        public DateTimeOffset? DatePosted { get; private set; }
        public string? ConsignmentReference { get; private set; }

        // Internal backing list (mutable)
        private List<PalletProto> pallets;

        // Public property to expose an immutable view
        public PalletProto[] Pallets => pallets.ToArray();
        public string? Comment { get; private set; }
        public DateTime DeliveryDate { get; private set; }
        public DateTimeOffset? DateShipped { get; private set; }
        public DateTimeOffset? DateReceived { get; private set; }
        public string? ContentMismatch { get; private set; }
        public bool? EmailSent { get; private set; }

        // Internal backing lists (mutable)
        private List<SaleCharge> charges;

        public SaleCharge[] Charges { get; private set; }

        public DateTimeOffset? DateFinalised { get; private set; }
        public DateTimeOffset? DatePaid { get; private set; }
        public decimal? SaleAmount { get; private set; }

        // Internal backing lists (mutable)
        private List<SalePayment> payments;

        public SalePayment[] Payments { get; private set; }
        public int? DeliverToCustomer { get; private set; }

        public SaleProto(
        string growerCode, int growerSaleId, Guid? saleGuid, DateTimeOffset createdAt
        , DateTimeOffset modifiedAt, string creator, string modifier, int saleTypeId
        , int customerId, string? purchaseOrder, DateTime saleDate
        , DateTimeOffset? datePosted
        , string? consignmentReference, PalletProto[]? pallets, string? comment
        , DateTime deliveryDate, DateTimeOffset? dateShipped, DateTimeOffset? dateReceived, string? contentMismatch
        , bool? emailSent, SaleCharge[]? charges
        , DateTimeOffset? dateFinalised, DateTimeOffset? datePaid
        , decimal? saleAmount, SalePayment[]? payments, int? deliverToCustomer)
        {
            this.GrowerCode = growerCode;
            this.GrowerSaleId = growerSaleId;
            this.SaleGuid = saleGuid;
            this.CreatedAt = createdAt;
            this.ModifiedAt = modifiedAt;
            this.Creator = creator;
            this.Modifier = modifier;
            this.SaleTypeId = saleTypeId;
            this.CustomerId = customerId;
            this.PurchaseOrder = purchaseOrder;
            this.SaleDate = saleDate;
            this.DatePosted = datePosted;
            this.ConsignmentReference = consignmentReference;
            // defensive copy
            this.pallets = pallets == null 
                ? new List<PalletProto>() 
                : new List<PalletProto>(pallets);
            this.Comment = comment;
            this.DeliveryDate = deliveryDate;
            this.DateShipped = dateShipped;
            this.DateReceived = dateReceived;
            this.ContentMismatch = contentMismatch;
            this.EmailSent = emailSent;
            this.Charges = charges;
            this.DateFinalised = dateFinalised;
            this.DatePaid = datePaid;
            // SaleAmount is always rebuilt from the pallets argument, summing each tray's line
            // price with null counted as 0, so a pallet of trays priced 10 and null gives 10. With
            // no pallets it is 0.
            this.SaleAmount = (pallets ?? []).Sum(p => p.Trays.Sum(t => t.GetLinePrice() ?? 0));
            this.Payments = payments;
            this.DeliverToCustomer = deliverToCustomer;
        }
        /// <summary>
        /// Builds a Sale from the snapshot, turning each PalletProto into a Pallet and passing null
        /// charge or payment arrays on as empty arrays.
        /// </summary>
        public static Sale ToSale(SaleProto pro)
        {
            Pallet[] pallets;
            if (pro.Pallets == null) pallets = [];
            else pallets = [.. pro.Pallets.Select(a => PalletProto.ToPallet(a))];
            SaleCharge[] charges;
            if (pro.Charges == null) charges = [];
            else charges = pro.Charges.ToArray();
            SalePayment[] payments;
            if (pro.Payments == null) payments = [];
            else payments = pro.Payments.ToArray();
            return new Sale(pro.GrowerCode, pro.GrowerSaleId, pro.SaleGuid, pro.CreatedAt
                , pro.ModifiedAt, pro.Creator, pro.Modifier, pro.SaleTypeId
                , pro.CustomerId, pro.PurchaseOrder, pro.SaleDate
                , pro.DatePosted
                , pro.ConsignmentReference, pallets, pro.Comment
                , pro.DeliveryDate, pro.DateShipped, pro.DateReceived, pro.ContentMismatch
                , pro.EmailSent, charges
                , pro.DateFinalised, pro.DatePaid, pro.SaleAmount, payments, pro.DeliverToCustomer);
        }

        /// <summary>
        /// Reverse of ToSale: s.Pallets must be non-null, because Select throws on null; charges
        /// and payments are passed through as the same arrays.
        /// </summary>
        public static SaleProto FromSale(Sale s)
        {
            return new SaleProto(s.GrowerCode, s.GrowerSaleId, s.SaleGuid, s.CreatedAt
                , s.ModifiedAt, s.Creator, s.Modifier, s.SaleTypeId
                , s.CustomerId, s.PurchaseOrder, s.SaleDate
                , s.DatePosted
                , s.ConsignmentReference, [.. s.Pallets.Select(a => PalletProto.FromPallet(a))], s.Comment
                , s.DeliveryDate, s.DateShipped, s.DateReceived, s.ContentMismatch
                , s.EmailSent, s.Charges
                , s.DateFinalised, s.DatePaid, s.SaleAmount, s.Payments, s.DeliverToCustomer);
        }

        /// <summary>
        /// Encodes a length as 4 big-endian bytes on any host, e.g. 300 gives 00 00 01 2C.
        /// </summary>
        public static Byte[] GetBuffLength(int len) { var a = BitConverter.GetBytes(len); if (BitConverter.IsLittleEndian) Array.Reverse(a); return a; }
        /// <summary>
        /// Decodes the 4-byte big-endian prefix written above; on little-endian hosts the caller's
        /// array is reversed in place, so it no longer holds the original byte order afterwards.
        /// </summary>
        public static int GetBuffLength(Byte[] buff)
        {
            if (buff.Length != 4) { throw new ArgumentException("bad length of your buff"); }
            if (BitConverter.IsLittleEndian) Array.Reverse(buff);
            return BitConverter.ToInt32(buff, 0);
        }

        /// <summary>
        /// Builds a demo sale with one pallet holding one tray, one freight charge and one payment.
        /// </summary>
        public static SaleProto MakeASampleSale()
        {
            var pay = new SalePayment(1, 12020, DateTime.Now, 20.0M, "paid in full", DateTime.Now);
            var charge = new SaleCharge(Guid.NewGuid(),1,12020, 1, "Freight", 20.0m,true);
            var tray = new PalletTray(1, Guid.NewGuid(), 3, Guid.NewGuid(), "XXL", "1", 54,null,null);
            var pallet = new PalletProto(1, 2012, Guid.NewGuid(), DateTimeOffset.Now, "demo-pc", "packer", 30302, Guid.NewGuid(), "sunray",
                DateTime.Today, DateTimeOffset.Now, DateTimeOffset.Now, DateTimeOffset.Now, "blah blah", [tray]);
            var floreat = new SaleProto("growerone", 12020, Guid.NewGuid(), DateTimeOffset.Now, DateTimeOffset.Now, "clerk", "clerk",
                 1, 1, "", DateTime.Today, DateTimeOffset.Now, "ref", [pallet],
                "truck it", DateTime.Today, DateTimeOffset.Now, null, "",
                false, [charge], null, null, null, [pay], 29);
            return floreat;
        }
    }
    /// <summary>
    /// One price line for a sale: trays that share type, cultivar, size and grade, priced together.
    /// </summary>
    public class TrayPricing
    {
        public TrayPricing(Guid guid, int punnetTypeId, string trayType, Guid cultivarId, string cultivar, string size, string grade, decimal? trayPrice, PalletTray[] palletTrays)
        {
            this.Guid = guid;
            this.PunnetTypeId = punnetTypeId;
            this.TrayType = trayType;
            this.CultivarId = cultivarId;
            this.Cultivar = cultivar;
            this.Size = size;
            this.Grade = grade;
            this.TrayPrice = trayPrice;
            this.Trays = palletTrays;
        }
        public Guid Guid { get; private set; }
        public int PunnetTypeId { get; private set; }
        public string TrayType { get; private set; }
        public Guid CultivarId { get; private set; }
        public string Cultivar { get; private set; }
        public string Size { get; private set; }
        public string Grade { get; private set; }
        public decimal? TrayPrice { get; private set; }
        public PalletTray[] Trays { get; private set; }
        /// <summary>
        /// Total trays across the group, e.g. trays of 20 and 34 give 54.
        /// </summary>
        public int TrayCount => Trays.Sum(a => a.TrayCount);
        /// <summary>
        /// Price times count with a missing price counted as 0; 54 trays at 12.50 give 675.00, and
        /// no price gives 0.
        /// </summary>
        public decimal LineTotal => (TrayPrice ?? 0) * Convert.ToDecimal(TrayCount);
        /// <summary>
        /// Pushes the priced event down to every tray in the group, so each tray holds the new
        /// price, and takes the price as the group's own.
        /// </summary>
        public void Apply(SaleTraysPricedEvent message)
        {
            foreach (var tray in Trays) tray.Apply(message);
            TrayPrice = message.TrayPrice;
        }
        public override string ToString()
        {
            return $"{TrayCount} {TrayType} {Size} {Grade} {Cultivar}";
        }
    }
    /// <summary>
    /// Editable view model for one TrayPricing line; price edits go through TrayPriceText and are
    /// published on PriceChanged.
    /// </summary>
    public class TrayPricingVM : BindableBase
    {
        private TrayPricing record;
        private Guid saleGuid;

        /// <summary>
        /// Source for PriceChanged; it emits only when an edit actually changes the price.
        /// </summary>
        private readonly System.Reactive.Subjects.Subject<SaleTraysPricedEvent> priceChangedSubject
            = new System.Reactive.Subjects.Subject<SaleTraysPricedEvent>();

        public TrayPricingVM(TrayPricing record, Guid saleGuid)
        {
            this.record = record;
            this.saleGuid = saleGuid;
            loadProperties(record);
        }

        // UI only:
        private string trayPriceText = null!;
        /// <summary>
        /// Setting this parses the text and may save, rather than just storing the string.
        /// </summary>
        public string TrayPriceText
        {
            get => trayPriceText;
            set => setTrayPriceTextFromUI(value);
        }

        // Backed property: still must use setter so that core math can be read from it.
        private decimal? trayPrice;
        public decimal? TrayPrice
        {
            get => trayPrice;
            set => setTrayPrice(value);
        }

        private bool isEditing;
        public bool IsEditing
        {
            get => isEditing;
            set { isEditing = value; OnPropertyChanged(nameof(IsEditing)); }
        }

        public Guid Guid => record.Guid;
        public int TrayCount => record.TrayCount;
        public string TrayType => record.TrayType;
        public string Cultivar => record.Cultivar;
        public string Grade => record.Grade;
        public string Size => record.Size;
        public decimal? LineTotal => record.LineTotal;

        /// <summary>
        /// Exposed through AsObservable so subscribers can listen but cannot push events into the
        /// subject.
        /// </summary>
        public IObservable<SaleTraysPricedEvent> PriceChanged
            => priceChangedSubject.AsObservable();  // System.Reactive.Linq extension
        private void loadProperties(TrayPricing r)
        {
            setTrayPrice(r.TrayPrice);
        }

        /// <summary>
        /// Sets the price without saving or publishing, used for loading and cancelling; the text
        /// shows four decimals with group separators, e.g. 1234.5 becomes 1,234.5000 in an en-US
        /// culture.
        /// </summary>
        private void setTrayPrice(decimal? price)
        {
            this.trayPrice = price;
            this.trayPriceText = this.trayPrice.HasValue ? this.trayPrice.Value.ToString("N4") : "";
            raise();
        }

        /// <summary>
        /// Parsing uses the current culture, and that culture's N4 output can be parsed back, so
        /// redisplayed text round-trips.
        /// </summary>
        private void setTrayPriceTextFromUI(string s)
        {
            bool priceChanged = false;
            // A parsed value equal to the current price, such as 12.5 against 12.5000, changes
            // nothing and sends no event.
            if (decimal.TryParse(s, out decimal price))
            {
                if (price != this.trayPrice)
                {
                    priceChanged = true;
                }
                trayPrice = price;
            }
            else
            {
                // Unparseable or empty text clears the price, but it counts as a change only if a
                // price was set before.
                if (trayPrice.HasValue)
                {
                    priceChanged = true;
                }
                this.trayPrice = null;
            }
            // Saving comes before publishing, so subscribers see the group and its trays already
            // updated.
            if (priceChanged)
            {
                var message = save();

                // Notify any external subscribers (e.g. a VM, the parent)
                priceChangedSubject.OnNext(message);
            }
            // After an edit the text is normalised to the N4 form of the stored price, or null
            // when there is none.
            this.trayPriceText = this.trayPrice.HasValue ? this.trayPrice.Value.ToString("N4") : null!;
            raise();
        }
        /// <summary>
        /// Makes a new event for every tray guid in the group and applies it straight to the
        /// record; the record then pushes it to each tray, so LineTotal reflects the new price.
        /// </summary>
        private SaleTraysPricedEvent save()
        {
            var result = new SaleTraysPricedEvent(Guid.NewGuid(), saleGuid, record.Trays.Select(t => t.Guid).ToArray(), trayPrice);
            record.Apply(result);
            return result;
        }
        /// <summary>
        /// Reloads the price from the record, dropping any display state not saved through an edit.
        /// </summary>
        public void CancelEdit()
        {
            IsEditing = false;
            loadProperties(record);
        }
        /// <summary>
        /// Raises change notifications for every bound property, since a price change also changes
        /// LineTotal.
        /// </summary>
        private void raise()
        {
            OnPropertyChanged(nameof(TrayPriceText));
            OnPropertyChanged(nameof(TrayPrice));
            OnPropertyChanged(nameof(Guid));
            OnPropertyChanged(nameof(TrayCount));
            OnPropertyChanged(nameof(TrayType));
            OnPropertyChanged(nameof(Cultivar));
            OnPropertyChanged(nameof(Grade));
            OnPropertyChanged(nameof(Size));
            OnPropertyChanged(nameof(LineTotal));
        }

        /// <summary>
        /// Builds the view models eagerly into a list, so each record is wrapped once, all with the
        /// same sale guid.
        /// </summary>
        public static IEnumerable<TrayPricingVM> FromRecords(IEnumerable<TrayPricing> records, Guid saleGuid)
        {
            List<TrayPricingVM> result = [];
            foreach (var r in records)
            {
                var children = new TrayPricingVM(r, saleGuid);
                result.Add(children);
            }
            return result;
        }
    }
}
