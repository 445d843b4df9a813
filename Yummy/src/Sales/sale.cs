/*
 * Models one sale as a set of pallets of priced tray lines, plus charges and payments, and works
 * out gross, net, charge and balance figures from them on every read. The private pallet, charge
 * and payment lists are filled by the constructor and then changed only by the Apply overloads,
 * each of which rejects an event whose sale guid differs from this sale's. The static helpers work
 * on many sales at once. EstimateWeeklyPrices builds a list of (week, punnet type, price)
 * estimates, and SumCultivarSales and SumSalesForWeek use that list to price unpriced trays, so it
 * must be built first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Types;
using Yummy.Packing;
using Yummy.List;

#nullable enable

namespace Yummy.Sales
{
    public class Sale
    {
        /// <summary>
        /// Known values for SaleTypeId. Nothing in this class checks SaleTypeId against them when
        /// it is set or replaced.
        /// </summary>
        public const int SaleTypeInvoice = 1;
        public const int SaleTypeConsignment = 2;
        public const int SaleTypeCredit = 3;

        /// <summary>
        /// Copies each incoming array into a private list, so later Apply calls add and remove
        /// without touching the caller's arrays. A null pallets, charges or payments array throws
        /// from the List constructor. Payments are sorted by PaymentDate, and OrderBy is stable, so
        /// payments with the same date keep their input order.
        /// </summary>
        public Sale(string growerCode, int growerSaleId, Guid? saleGuid, DateTimeOffset createdAt, DateTimeOffset modifiedAt, string creator, string modifier, int saleTypeId, int customerId, string? purchaseOrder, DateTime saleDate, DateTimeOffset? datePosted, string? consignmentReference, Pallet[] pallets, string? comment, DateTime deliveryDate, DateTimeOffset? dateShipped, DateTimeOffset? dateReceived, string? contentMismatch, bool? emailSent, SaleCharge[] charges, DateTimeOffset? dateFinalised, DateTimeOffset? datePaid, decimal? saleAmount, SalePayment[] payments, int? deliverToCustomer)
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
            // pallets, from p
            this.pallets = new List<Pallet>(pallets);

            this.Comment = comment;
            this.DeliveryDate = deliveryDate;
            this.DateShipped = dateShipped;
            this.DateReceived = dateReceived;
            this.ContentMismatch = contentMismatch;
            this.EmailSent = emailSent;

            // charges, from charges
            this.charges = new List<SaleCharge>(charges);

            this.DateFinalised = dateFinalised;
            this.DatePaid = datePaid;

            // we should not be relying on the server to tell us here
            // also this allows us to check the value when checking payments
            // though there is a chance that the server value is more
            // up to date because theoretically, the total value could be different?
            // ie, if one of the trays is removed?
            this.SaleAmount = pallets.Sum(p => p.Trays.Sum(t => t.GetLinePrice() ?? 0));

            // payments, from payments
            this.payments = new List<SalePayment>(Enumerable.OrderBy(payments, a => a.PaymentDate));
            this.DeliverToCustomer = deliverToCustomer;
        }

        /// <summary>
        /// Every property has a private setter, so only the constructor, the Apply overloads, Post
        /// and Email change the sale after it is built.
        /// </summary>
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

        /// <summary>
        /// Pallets returns a new array on each read, so changing that array does not change the
        /// sale. The Pallet objects inside it are the same instances the sale holds.
        /// </summary>
        List<Pallet> pallets;
        public Pallet[] Pallets
        {
            get { return pallets.ToArray(); }
        }

        public string? Comment { get; private set; }
        public DateTime DeliveryDate { get; private set; }
        public DateTimeOffset? DateShipped { get; private set; }
        public DateTimeOffset? DateReceived { get; private set; }
        public string? ContentMismatch { get; private set; }
        public bool? EmailSent { get; private set; }

        /// <summary>
        /// Same copy-on-read pattern as pallets. Charges are changed only by the charge added and
        /// deleted events.
        /// </summary>
        List<SaleCharge> charges;
        public SaleCharge[] Charges
        {
            get { return charges.ToArray(); }
        }

        public DateTimeOffset? DateFinalised { get; private set; }
        public DateTimeOffset? DatePaid { get; private set; }

        /// <summary>
        /// Set once in the constructor from the tray line prices, treating unpriced lines as 0.
        /// Unlike SalesGross, it does not follow later pallet, pricing or removal events.
        /// </summary>
        public decimal? SaleAmount { get; private set; }

        /// <summary>
        /// Only the constructor's set is sorted by date. Payments added later by an event go to the
        /// end, so the list is not kept in date order after that.
        /// </summary>
        private List<SalePayment> payments;
        public SalePayment[] Payments
        {
            get
            {
                return payments.ToArray();
            }
        }

        /// <summary>
        /// Set only by the constructor. No event handler here changes it.
        /// </summary>
        public int? DeliverToCustomer { get; private set; } // this is used by inprogresssalesview...
        /// <summary>
        /// Stays an empty string until ApplyCustomerName is called. Nothing else writes it.
        /// </summary>
        private string customerName = "";

        /// <summary>
        /// this is only populated if the sales pages have filled it in because
        /// it builds that from a datatable from the server.  this could probably
        /// be a lot improved but it is doable the way it is
        /// </summary>
        public string CustomerName => customerName;
        /// <summary>
        /// Stays an empty string until ApplyDeliveryCustomerName is called.
        /// </summary>
        private string deliveryCustomerName = "";

        /// <summary>
        /// this is only populated if the sales pages have filled it in because
        /// it builds that from a datatable from the server.  this could probably
        /// be a lot improved but it is doable the way it is
        /// </summary>
        public string DeliveryCustomerName => deliveryCustomerName;

        /// <summary>
        /// this was in f introw
        /// </summary>
        public decimal SalesGross => this.pallets.Sum(p => p.Trays.Sum(t => t.GetLinePrice() ?? 0));
        /// <summary>
        /// Subtracts every charge, whatever its type, from the gross. For example, tray lines of
        /// 500, freight of 40 and GST of 60 give 400. AmountOwing builds on this value.
        /// </summary>
        public decimal SalesNet => this.pallets.Sum(p => p.Trays.Sum(t => t.GetLinePrice() ?? 0)) - this.charges.Sum(c => c.Amount);

        /// <summary>
        /// this was in f introw
        /// </summary>
        public decimal Freight => this.charges.Where(c => c.ChargeTypeId == SaleCharge.CHARGETYPE_FREIGHT).Sum(c => c.Amount);

        /// <summary>
        /// this was in f introw
        /// </summary>
        public decimal Royalties => this.charges.Where(c => c.ChargeTypeId == SaleCharge.CHARGETYPE_ROYALTIES).Sum(c => c.Amount);

        /// <summary>
        /// this was in f introw
        /// </summary>
        public decimal GstCharged => this.charges.Where(c => c.ChargeTypeId == SaleCharge.CHARGETYPE_GST).Sum(c => c.Amount);

        /// <summary>
        /// this was in f introw
        /// </summary>
        public decimal TotalCharges => this.charges.Sum(c => c.Amount);

        /// <summary>
        /// this was in f introw
        /// </summary>
        public int PalletCount
        {
            // Counts pallets, not trays.
            get { return this.pallets.Count; }
        }

        /// <summary>
        /// this was in f introw
        /// </summary>
        public int TrayCount
        {
            // Adds up each tray line's TrayCount, so one line with TrayCount 5 counts as 5 trays.
            get { return this.pallets.Sum(p => p.Trays.Sum(t => t.TrayCount)); }
        }

        /// <summary>
        /// this was in f introw
        /// </summary>
        public int UnpricedTrays
        {
            // Counts the trays on lines with no TrayPrice. For example, lines of 5 unpriced, 3
            // priced and 2 unpriced trays give 7.
            get { return this.pallets.Sum(p => p.Trays.Where(a => !a.TrayPrice.HasValue).Sum(t => t.TrayCount)); }
        }

        /// <summary>
        /// this was in f introw
        /// </summary>
        public decimal AmountPaid
        {
            // Adds up every payment's Amount, with no filter by date or type.
            get { return this.payments.Sum(p => p.Amount); }
        }
        /// <summary>
        /// Net sales minus payments, so it goes negative when the sale is overpaid. For example, a
        /// net of 400 and payments of 450 give -50.
        /// </summary>
        public decimal AmountOwing
        {
            get { return this.SalesNet - this.AmountPaid; }
        }

        /// <summary>
        /// Adds up each pallet's face-value weight and multiplies the total by overpackFactor. With
        /// the default 1.1, a face value of 1000 kg gives about 1100.
        /// </summary>
        public double CalculateWeightKgs(IEnumerable<PunnetType> allPunnets, float overpackFactor = 1.1f)
        {
            return pallets.Sum(a => a.CalculateWeightFaceValueKgs(allPunnets)) * overpackFactor;
        }

        /// <summary>
        /// Flattens the trays of all pallets, then groups them by cultivar, punnet type, grade,
        /// size and price. Trays that match except for price fall into separate groups, and
        /// unpriced trays form their own group. Each group gets a fresh Guid on every call, so
        /// these guids are not stable between calls. The type and cultivar descriptions are null
        /// when the lookups find no match. The result is sorted by type, cultivar, grade, size,
        /// then price, with a null price sorting as 0.
        /// </summary>
        public TrayPricing[] GetTrayPricings(IEnumerable<PunnetType> punnetTypes, IEnumerable<Cultivar> cultivars)
        {
            List<PalletTray> allTrays = new List<PalletTray>();

            foreach (Pallet p in this.pallets)
            {
                allTrays.AddRange(p.Trays);
            }

            // The anonymous-type key compares all five members by value, so trays from different
            // pallets with equal keys end up in one group.
            return allTrays.GroupBy(t => new
            {
                t.CultivarId,
                t.PunnetTypeId,
                t.Grade,
                t.Size,
                t.TrayPrice // this can be null
            }).Select(g => new TrayPricing(
                guid: Guid.NewGuid(),
                punnetTypeId: g.Key.PunnetTypeId,
                trayType: punnetTypes.Where(a => a.PunnetTypeId == g.Key.PunnetTypeId).Select(a => a.Description).FirstOrDefault(),
                cultivarId: g.Key.CultivarId,
                cultivar: cultivars.Where(a => a.CultivarGuid == g.Key.CultivarId).Select(a => a.Description).FirstOrDefault(),
                size: g.Key.Size,
                grade: g.Key.Grade,
                trayPrice: g.Key.TrayPrice,
                palletTrays: g.ToArray()
            )).OrderBy(a => a.TrayType).ThenBy(b => b.Cultivar).ThenBy(c => c.Grade).ThenBy(d => d.Size).ThenBy(e => e.TrayPrice.GetValueOrDefault()).ToArray(); ;
        }

        /// <summary>
        /// Checks the sale guid first and then refuses a shipped sale, and either failure throws
        /// before any field changes. This is the only overload here that updates ModifiedAt and
        /// Modifier, and it takes them from the envelope, not from the event body.
        /// </summary>
        public void Apply(IEnvelope<SaleInfoChangedEvent> e)
        {
            var @event = e.TBody;

            if (@event.Info.SaleGuid != this.SaleGuid)
                throw new ArgumentException("sale guid does not match command");

            if (this.DateShipped is not null)
                throw new InvalidOperationException("cannot modify a shipped sale");

            this.ModifiedAt = e.Time;
            this.Modifier = e.Username;
            this.SaleTypeId = @event.Info.SaleTypeId;
            this.CustomerId = @event.Info.CustomerId;
            this.PurchaseOrder = @event.Info.PurchaseOrder;
            this.SaleDate = @event.Info.SaleDate;
            this.Comment = @event.Info.Comment;
            this.DeliveryDate = @event.Info.DeliveryDate;
        }

        /// <summary>
        /// Records the ship date and then passes the same envelope to every pallet. The loop runs
        /// over the Pallets copy, not over the private list itself.
        /// </summary>
        public void Apply(IEnvelope<SaleShippedEvent> e)
        {
            SaleShippedEvent @event = e.TBody;

            if (@event.SaleGuid != this.SaleGuid)
                throw new ArgumentException("sale Guid does not match event");

            this.DateShipped = @event.DateShipped;

            foreach (Pallet p in this.Pallets)
            {
                p.Apply(e);
            }
        }

        /// <summary>
        /// Writes the same field as Post, but takes the date from the event.
        /// </summary>
        public void Apply(IEnvelope<SalePostedEvent> e)
        {
            SalePostedEvent @event = e.TBody;

            if (@event.SaleGuid != this.SaleGuid)
                throw new ArgumentException("sale Guid does not match event");
            this.DatePosted = @event.DatePosted;
        }

        /// <summary>
        /// Replaces the comment outright. A null NewComment is stored as given.
        /// </summary>
        public void Apply(IEnvelope<SaleCommentChangedEvent> e)
        {
            SaleCommentChangedEvent @event = e.TBody;

            if (@event.SaleGuid != this.SaleGuid)
                throw new ArgumentException("sale Guid does not match event");
            this.Comment = @event.NewComment;
        }

        /// <summary>
        /// The caller supplies the Pallet object, and its guid must match the event's. If a pallet
        /// with that guid is already on the sale, the method returns without changing anything, so
        /// a repeated event adds the pallet only once. The pallet is added to the list before it
        /// receives the event.
        /// </summary>
        public void Apply(IEnvelope<PalletAddedToSaleEvent> e, Pallet pallet)
        {
            PalletAddedToSaleEvent @event = e.TBody;

            if (@event.SaleGuid != this.SaleGuid)
                throw new ArgumentException("sale Guid does not match event");

            if (@event.PalletGuid != pallet.PalletGuid)
                throw new ArgumentException("Pallet object does not match event");

            if (this.pallets.Any(a => a.PalletGuid == pallet.PalletGuid))
                return;

            this.pallets.Add(pallet);

            pallet.Apply(e);
        }

        /// <summary>
        /// Unlike a removal, fixing a pallet that is not on the sale throws. The change itself is
        /// made by the pallet's own Apply.
        /// </summary>
        public void Apply(IEnvelope<PalletFixedEvent> e)
        {
            PalletFixedEvent @event = e.TBody;

            if (@event.SaleGuid != this.SaleGuid)
                throw new ArgumentException("sale Guid does not match event");

            Pallet? pallet = this.pallets.FirstOrDefault(a => a.PalletGuid == @event.PalletGuid);

            if (pallet == null)
                throw new ArgumentException("Cannot fix a pallet that is not there.");

            pallet.Apply(e);
        }

        /// <summary>
        /// A pallet that is not on the sale is ignored, so a repeated removal is harmless. The
        /// pallet is taken off the list first and then receives the event.
        /// </summary>
        public void Apply(IEnvelope<PalletRemovedFromSaleEvent> e)
        {
            PalletRemovedFromSaleEvent @event = e.TBody;

            if (@event.SaleGuid != this.SaleGuid)
                throw new ArgumentException("sale Guid does not match event");

            Pallet? pallet = this.pallets.FirstOrDefault(a => a.PalletGuid == @event.PalletGuid);

            if (pallet == null)
                return;

            this.pallets.Remove(pallet);

            pallet.Apply(e);
        }

        /// <summary>
        /// Checks every tray on every pallet against the event's list of tray guids. Matching trays
        /// receive the event body, not the envelope, and trays not listed are left as they were.
        /// Repricing changes SalesGross, SalesNet and AmountOwing, but not SaleAmount.
        /// </summary>
        public void Apply(IEnvelope<SaleTraysPricedEvent> message)
        {
            SaleTraysPricedEvent @event = message.TBody;

            if (@event.SaleGuid != this.SaleGuid)
                throw new ArgumentException("sale Guid does not match event");

            foreach (PalletTray tray in this.pallets.SelectMany(p => p.Trays))
            {
                // i don't like doing lots of nested loops looking for things, it generally makes me think the logic is in the wrong place
                // but i made an exception for this because we definitely wanna encapsulate the monetary logic in the pallettray object

                if (@event.PalletTrayGuids.Contains(tray.Guid))
                {
                    tray.Apply(@event);
                }
            }
        }

        /// <summary>
        /// Charges are matched by ChargeGuid, so replaying the same event adds the charge only
        /// once.
        /// </summary>
        public void Apply(IEnvelope<SaleChargeAddedEvent> message)
        {
            SaleChargeAddedEvent @event = message.TBody;

            if (@event.SaleGuid != this.SaleGuid)
                throw new ArgumentException("sale Guid does not match event");

            SaleCharge charge = @event.SaleCharge;

            // only adds if they are not already in the list
            if (!this.charges.Any(ch => ch.ChargeGuid == charge.ChargeGuid))
                this.charges.Add(charge);
        }

        /// <summary>
        /// A charge guid that is not on the sale is ignored.
        /// </summary>
        public void Apply(IEnvelope<SaleChargeDeletedEvent> message)
        {
            SaleChargeDeletedEvent cmd = message.TBody;

            if (cmd.SaleGuid != this.SaleGuid)
                throw new ArgumentException("sale Guid does not match event");

            SaleCharge? charge = this.charges.FirstOrDefault(a => a.ChargeGuid == cmd.SaleChargeGuid);

            if (charge is not null)
                this.charges.Remove(charge);
        }

        public void Apply(IEnvelope<SalePaymentAddedEvent> message)
        {
            SalePaymentAddedEvent @event = message.TBody;

            if (@event.SaleGuid != this.SaleGuid)
                throw new ArgumentException("sale Guid does not match event");

            SalePayment payment = @event.SalePayment;
            // Payments are matched on amount, date and comment, not on an id. For example, a
            // second payment of 100 on the same date with the same comment counts as already
            // present and is not added.
            if (!this.payments.Any(pm => pm.Amount == payment.Amount && pm.PaymentDate == payment.PaymentDate && pm.Comment == payment.Comment))
                this.payments.Add(payment);
        }

        /// <summary>
        /// Removes the first payment whose SalePaymentId matches. A missing id is ignored.
        /// </summary>
        public void Apply(IEnvelope<SalePaymentDeletedEvent> message)
        {
            SalePaymentDeletedEvent cmd = message.TBody;

            if (cmd.SaleGuid != this.SaleGuid)
                throw new ArgumentException("sale Guid does not match event");

            SalePayment? payment = this.payments.FirstOrDefault(a => a.SalePaymentId == cmd.SalePaymentId);

            if (payment is not null)
                this.payments.Remove(payment);
        }

        /// <summary>
        /// The only writer of CustomerName.
        /// </summary>
        public void ApplyCustomerName(string name)
        {
            this.customerName = name;
        }

        /// <summary>
        /// The only writer of DeliveryCustomerName.
        /// </summary>
        public void ApplyDeliveryCustomerName(string name)
        {
            this.deliveryCustomerName = name;
        }

        /// <summary>
        /// Sets the same DatePosted that the posted event sets, taking the value from the command.
        /// </summary>
        public void Post(PostSaleCommand cmd)
        {
            if (cmd.SaleGuid != this.SaleGuid)
                throw new ArgumentException("sale Guid does not match command");

            this.DatePosted = cmd.DatePosted;
        }

        /// <summary>
        /// Only sets EmailSent to true. Apart from the guid check, nothing else is read from the
        /// command.
        /// </summary>
        public void Email(EmailInvoiceCommand cmd)
        {
            if (cmd.SaleGuid != this.SaleGuid)
                throw new ArgumentException("sale Guid does not match command");

            this.EmailSent = true;
        }

        /// <summary>
        /// this is in the legacy function PostGenerateTableData
        /// </summary>
        public static IEnumerable<(YummyWeek week, PunnetType variety, decimal price)> EstimateWeeklyPrices(IEnumerable<Sale> sales, IEnumerable<PunnetType> punnetTypes)
        {
            // Estimates are added week by week in ascending order, and GetLastPrice depends on
            // that to carry a price forward.
            List<(YummyWeek week, PunnetType variety, decimal price)> result = new List<(YummyWeek week, PunnetType variety, decimal price)>();

            // Min and Max throw on an empty sequence, so with no sales the method returns the
            // empty list first.
            if (sales.Count() == 0)
                return result;

            var minDate = sales.Min(s => s.SaleDate);
            var maxDate = sales.Max(s => s.SaleDate);

            var minWeek = YummyWeek.FromDate(minDate);
            var maxWeek = YummyWeek.FromDate(maxDate);

            var ww = minWeek;
            var nextWeek = ww.GetNextWeek();

            // Steps one week at a time from the first sale's week through the last sale's week,
            // inclusive. Each pass takes the sales dated from this week's Date up to, but not
            // including, the next week's Date.
            while (ww.Date <= maxWeek.Date)
            {
                List<PalletTray> trays = sales.Where(s => s.SaleDate >= ww.Date && s.SaleDate < nextWeek.Date)
                                              .ToList()
                                              .SelectMany(s => s.Pallets.SelectMany(p => p.Trays))
                                              .ToList();

                // Adds one estimate for each punnet type that has trays in the week. A punnet type
                // with no trays in a week gets no entry for that week.
                foreach (int punnetTypeId in trays.Select(t => t.PunnetTypeId).Distinct())
                {
                    PunnetType? pt = punnetTypes.FirstOrDefault(pt => pt.PunnetTypeId == punnetTypeId);

                    // A punnet type id with no matching PunnetType gives a null pt, and no
                    // estimate is added for it.
                    if (pt == null)
                        continue;
                    var avgPrice = Sale.GetAvgPrice(trays, pt);
                    // The weekly average comes first. If the week has no priced trays of this
                    // type, the most recent earlier estimate is used, and failing that, 0. For
                    // example, an average of 5.00 in week 1 and only unpriced trays in week 2
                    // gives 5.00 for both weeks.
                    decimal price = avgPrice ?? Sale.GetLastPrice(result, pt) ?? 0;

                    var estimate = (ww, pt, price);
                    result.Add(estimate);
                }

                ww = nextWeek;
                nextWeek = nextWeek.GetNextWeek();
            }

            return result;
        }

        /// <summary>
        /// this is in newer places using GetAvg() and in older places using the fill first non null, and finally a hardcoded 4.7m
        /// </summary>
        public static decimal? GetAvgPrice(IEnumerable<PalletTray> unfilteredtrays, PunnetType punnetType)
        {
            if (punnetType == null)
                return null;

            // Keeps only the trays of this punnet type that have a price, so unpriced trays never
            // pull the average down.
            var trays = unfilteredtrays.Where(a => a.PunnetTypeId == punnetType.PunnetTypeId)
                                       .Where(a => a.TrayPrice.HasValue)
                                       .ToArray();

            if (trays.Length == 0)
                return null;

            // The average is weighted by TrayCount. For example, 10 trays at 4.00 and 30 at 6.00
            // give (40 + 180) / 40 = 5.50.
            int trayCount = trays.Sum(t => t.TrayCount);

            // A total count of zero returns null instead of dividing by zero.
            if (trayCount == 0)
                return null;
            else
                return trays.Sum(t => t.TrayCount * t.TrayPrice.GetValueOrDefault()) / trayCount;
        }

        public static decimal? GetLastPrice(List<(YummyWeek week, PunnetType variety, decimal price)> estiMatrix, PunnetType punnetType)
        {
            if (punnetType == null)
                return null;

            // OrderBy is stable, so if two entries share a week date, the one added later is taken
            // as the last.
            var prices = estiMatrix.Where(a => a.variety.PunnetTypeId == punnetType.PunnetTypeId)
                                   .OrderBy(a => a.week.Date)
                                   .ToArray();
            if (prices.Length == 0)
                return null;
            else
                return prices.Last().price;
        }

        /// <summary>
        /// For each cultivar that appears on any tray and is found in cultivars, adds up the tray
        /// value and the weight in tonnes over every week the sales span. Unpriced trays are valued
        /// at the estimate for the week they were sold in. The result has one entry per cultivar,
        /// in the order the cultivar ids first appear.
        /// </summary>
        public static IEnumerable<(Cultivar cultivar, decimal milkTrays, decimal weightInTonnes)> SumCultivarSales(Sale[] sales, IEnumerable<(YummyWeek week, PunnetType variety, decimal price)> estiMatrix, IEnumerable<Cultivar> cultivars)
        {
            Dictionary<Guid, decimal> exportTrays = new Dictionary<Guid, decimal>();
            Dictionary<Guid, decimal> exportWeights = new Dictionary<Guid, decimal>();

            // A cultivar id with no match in cultivars gives a null entry, which is left out.
            var inUseCultivars = sales.ToList().SelectMany(s => s.Pallets.SelectMany(p => p.Trays))
                                               .Select(t => t.CultivarId)
                                               .Distinct()
                                               .Select(cultId => cultivars.FirstOrDefault(c => c.CultivarGuid == cultId))
                                               .OfType<Cultivar>()
                                               .ToArray();

            foreach (Cultivar cultivar in inUseCultivars)
            {
                // The ids were made distinct above, so Add never meets a duplicate key here.
                exportTrays.Add(cultivar.CultivarGuid, 0);
                exportWeights.Add(cultivar.CultivarGuid, 0);
            }

            // With no sales there is no min or max date to take, so the result is empty.
            if (sales.Length == 0)
                return new List<(Cultivar cultivar, decimal milkTrays, decimal weightInTonnes)>();

            // Uses the same week range and week loop as EstimateWeeklyPrices, so the week values
            // match those in the estimate list.
            var minWeek = YummyWeek.FromDate(sales.Min(s => s.SaleDate));
            var maxWeek = YummyWeek.FromDate(sales.Max(s => s.SaleDate));

            var ww = minWeek;
            var nextWeek = ww.GetNextWeek();
            List<(Cultivar cultivar, decimal milkTrays, decimal weightInTonnes)> trayFigures = new List<(Cultivar cultivar, decimal milkTrays, decimal weightInTonnes)>();

            while (ww.Date <= maxWeek.Date)
            {
                List<PalletTray> trays = sales.Where(s => s.SaleDate >= ww.Date && s.SaleDate < nextWeek.Date)
                                              .ToList()
                                              .SelectMany(s => s.Pallets.SelectMany(p => p.Trays))
                                              .ToList();

                foreach (Cultivar cultivar in inUseCultivars)
                {
                    decimal currExpTrays = exportTrays[cultivar.CultivarGuid];
                    decimal currExpWeights = exportWeights[cultivar.CultivarGuid];

                    // Sends only this cultivar's trays for the week, and adds the returned totals
                    // to the running totals.
                    var figuresForWeek = SumSalesForWeek(ww, trays.Where(t => t.CultivarId == cultivar.CultivarGuid).ToArray(), estiMatrix);

                    exportTrays[cultivar.CultivarGuid] = currExpTrays + figuresForWeek.trayMilkValue;
                    exportWeights[cultivar.CultivarGuid] = currExpWeights + figuresForWeek.weightInTonnes;
                }

                ww = nextWeek;
                nextWeek = nextWeek.GetNextWeek();
            }

            foreach (Cultivar cultivar in inUseCultivars)
            {
                trayFigures.Add((cultivar, exportTrays[cultivar.CultivarGuid], exportWeights[cultivar.CultivarGuid]));
            }

            return trayFigures.ToArray();
        }

        /// <summary>
        /// this is in the legacy function PostGridCouble() and Reiterate()
        /// </summary>
        public static (decimal trayMilkValue, decimal weightInTonnes) SumSalesForWeek(YummyWeek week, PalletTray[] trays, IEnumerable<(YummyWeek week, PunnetType variety, decimal price)> estiMatrix)
        {
            decimal trayMilkValue = 0, weightInKgs = 0;

            // For each tray, the value is TrayCount times its own price, or, when it has none,
            // times the estimate for this week and punnet type.
            for (int j = 0; j < trays.Length; j++)
            {
                PalletTray tray = trays[j];
                // FirstOrDefault on a tuple sequence never returns null. When nothing matches it
                // returns a tuple with a null variety, and the weight line below skips that tray.
                var punnetType = estiMatrix.FirstOrDefault(a => a.variety.PunnetTypeId == tray.PunnetTypeId).variety;

                // For example, 12 unpriced trays with an estimate of 5.50 add 66. If there is no
                // estimate, lookupPrice gives 0 and the trays add nothing to the value.
                decimal price;

                if (tray.TrayPrice.HasValue)
                    price = tray.TrayPrice.Value;
                else
                    price = lookupPrice(week, tray.PunnetTypeId, estiMatrix);

                trayMilkValue += (tray.TrayCount * price);

                // Weight is tray count times the punnet type's default tray count times its
                // weight, divided by 1000. For example 10 trays × 8 × 250 = 20000, which gives 20
                // here. The punnet type comes from the estimate list, so a punnet type missing
                // from that list gives a default tuple whose variety is null and adds no weight.
                if (punnetType != null)
                    weightInKgs += (decimal)(tray.TrayCount * punnetType.DefaultTrayCount * punnetType.Weight) / 1000m;
            }

            return (trayMilkValue, weightInKgs);
        }

        /// <summary>
        /// Returns the price of the first estimate for this week and punnet type, comparing weeks
        /// with ==. It returns 0 when there is none.
        /// </summary>
        static decimal lookupPrice(YummyWeek week, int punnetTypeId, IEnumerable<(YummyWeek week, PunnetType variety, decimal price)> estiMatrix)
        {
            var possiblePrices = estiMatrix.Where(e => e.week == week && e.variety.PunnetTypeId == punnetTypeId);
            if (possiblePrices.Count() > 0)
                return possiblePrices.First().price;

            return 0;
        }
    }
}
