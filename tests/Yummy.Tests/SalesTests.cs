/*
 * Tests how sales and pallets apply their events and how a tray pricing row works out its line
 * total. Each event is wrapped by Env in an envelope with fixed org, user and shed. NewSale builds
 * an invoice sale with SaleGuid so the events below target it, and Tray and NewPallet build
 * pallets with given tray counts.
 */
using Yummy.Packing;
using Yummy.Sales;
using Yummy.Types;

namespace Yummy.Tests;

public class SalesTests
{
    static readonly Guid SaleGuid = Guid.NewGuid();
    static readonly DateTime Day = new(2024, 3, 5);

    static IEnvelope<T> Env<T>(T message) where T : IMessage => Envelope<T>.Create(message, "org", "user", "shed");

    static Sale NewSale() =>
        new("org", 1, SaleGuid, DateTimeOffset.Now, DateTimeOffset.Now, "user", "user", Sale.SaleTypeInvoice, 3, null, Day,
            null, null, [], null, Day, null, null, null, null, [], null, null, null, [], null);

    static PalletTray Tray(int count) => new(null, Guid.NewGuid(), 1, Guid.NewGuid(), "L", "A", count, null, null);

    static Pallet NewPallet(params PalletTray[] trays) =>
        new(null, 1, Guid.NewGuid(), DateTimeOffset.Now, "shed", "user", null, null, "org", Day, null, null, null, "", trays);

    [Fact]
    public void Sale_applies_its_events()
    {
        var sale = NewSale();
        var priced = Tray(10);
        var pallet = NewPallet(priced, Tray(4));

        // The pallet is passed with the event so its SaleGuid is set as well as the sale's counts.
        sale.Apply(Env(new PalletAddedToSaleEvent(Guid.NewGuid(), SaleGuid, pallet.PalletGuid, 1)), pallet);
        // Only the 10-tray line is priced, at 12.5 for 125 gross; the 4-tray line stays unpriced.
        sale.Apply(Env(new SaleTraysPricedEvent(Guid.NewGuid(), SaleGuid, [priced.Guid], 12.5m)));
        // The 20 charge is reported as freight and comes off the gross, giving 125 − 20 = 105 net.
        sale.Apply(Env(new SaleChargeAddedEvent(Guid.NewGuid(), SaleGuid, new SaleCharge(Guid.NewGuid(), null, 1, 1, "Freight", 20m, true))));
        // Owing is 105 net less the 50 payment, or 55.
        sale.Apply(Env(new SalePaymentAddedEvent(Guid.NewGuid(), SaleGuid, new SalePayment(null, 1, Day, 50m, "eft", DateTimeOffset.Now))));

        Assert.Equal(SaleGuid, pallet.SaleGuid);
        Assert.Equal((1, 14, 4), (sale.PalletCount, sale.TrayCount, sale.UnpricedTrays));
        Assert.Equal((125m, 105m, 20m), (sale.SalesGross, sale.SalesNet, sale.Freight));
        Assert.Equal(55m, sale.AmountOwing);

        // Removing the pallet clears both the sale's count and the pallet's own SaleGuid.
        sale.Apply(Env(new PalletRemovedFromSaleEvent(Guid.NewGuid(), SaleGuid, pallet.PalletGuid)));
        Assert.Equal((0, (Guid?)null), (sale.PalletCount, pallet.SaleGuid));
    }

    [Fact]
    public void A_typed_tray_price_sets_the_line_total_and_stays_after_cancel()
    {
        var row = new TrayPricingVM(new TrayPricing(Guid.NewGuid(), 1, "Tray", Guid.NewGuid(), "Albion", "L", "A", null, [Tray(10), Tray(4)]), SaleGuid);

        // The typed 12.5 times the row's 10 + 4 trays is 175.
        row.TrayPriceText = "12.5";
        Assert.Equal(175m, row.LineTotal);

        row.CancelEdit();
        Assert.Equal(12.5m, row.TrayPrice);
    }

    [Fact]
    public void Replayed_events_are_not_counted_twice()
    {
        var sale = NewSale();
        var pallet = NewPallet(Tray(3));
        var added = Env(new PalletAddedToSaleEvent(Guid.NewGuid(), SaleGuid, pallet.PalletGuid, 1));
        var charge = Env(new SaleChargeAddedEvent(Guid.NewGuid(), SaleGuid, new SaleCharge(Guid.NewGuid(), null, 1, 2, "Royalty", 5m, false)));
        var payment = Env(new SalePaymentAddedEvent(Guid.NewGuid(), SaleGuid, new SalePayment(null, 1, Day, 10m, "eft", DateTimeOffset.Now)));

        // The same envelope objects are applied twice; the totals show the second pass adds
        // nothing.
        for (int i = 0; i < 2; i++)
        {
            sale.Apply(added, pallet);
            sale.Apply(charge);
            sale.Apply(payment);
        }

        Assert.Equal((1, 5m, 10m), (sale.PalletCount, sale.TotalCharges, sale.AmountPaid));
    }

    [Fact]
    public void Events_for_another_sale_or_a_missing_pallet_are_refused()
    {
        var sale = NewSale();
        var pallet = NewPallet(Tray(3));

        // The event names a different sale guid than this sale's.
        Assert.Throws<ArgumentException>(() => sale.Apply(Env(new PalletAddedToSaleEvent(Guid.NewGuid(), Guid.NewGuid(), pallet.PalletGuid, 1)), pallet));
        Assert.Throws<ArgumentException>(() => sale.Apply(Env(new SaleCommentChangedEvent(Guid.NewGuid(), Guid.NewGuid(), "x"))));
        // A pallet fix event is refused when applied to a sale.
        Assert.Throws<ArgumentException>(() => sale.Apply(Env(new PalletFixedEvent(Guid.NewGuid(), pallet.PalletGuid, SaleGuid, [], "fix"))));
    }

    [Fact]
    public void Pallet_fix_keeps_or_corrects_the_packed_date()
    {
        var pallet = NewPallet(Tray(10));
        var packed = pallet.PackedAt;
        var fixedTray = Tray(8);

        // A fix with no packed date leaves PackedAt as it was.
        pallet.Apply(Env(new PalletFixedEvent(Guid.NewGuid(), pallet.PalletGuid, null, [fixedTray], "")));
        Assert.Equal(packed, pallet.PackedAt);

        // A fix that carries a date replaces PackedAt, and the pallet's trays become the fixed
        // list of 8.
        pallet.Apply(Env(new PalletFixedEvent(Guid.NewGuid(), pallet.PalletGuid, null, [fixedTray], "", new DateTimeOffset(Day, TimeSpan.Zero))));
        Assert.Equal((Day, 8), (pallet.PackedAt.Date, pallet.Trays.Sum(t => t.TrayCount)));
    }
}
