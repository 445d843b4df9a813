/*
 * Flattens a sale, its organisation, the primary contractor and two customers into one object that
 * an invoice can be printed from. FromSale builds it in a single object initializer. The seller
 * details come from the organisation and contractor. The customer and delivery blocks are filled
 * from the same delivery-address fields of their customers. Each pallet becomes a
 * PalletDisplayViewModel, in the order of its display number, and the pallet and tray counts are
 * summed from those.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Yummy.Contractors;
using Yummy.Central;
using Yummy.List;
using Yummy.Packing;
using Yummy.Types;

namespace Yummy.Sales
{
  // A demultiplexed version of Sale, suitable for display tasks

  public class SaleDisplayViewModel : BindableBase
  {
    // The "Grower" here is the "seller", i.e. the company issuing the invoice

    public string GrowerCode { get; private set; }
    /// <summary>
    /// These fields are flattened from the organisation, contractor and customers so an invoice can
    /// be printed from one object.
    /// </summary>
    public string GrowerShortCode { get; private set; }
    /// <summary>
    /// Taken from the organisation's Name. The address and contact fields below come from the
    /// contractor instead.
    /// </summary>
    public string GrowerName { get; private set; }

    /// <summary>
    /// The seller address is the contractor's business address, not an organisation address.
    /// </summary>
    public string AddrStreet { get; private set; }
    public string AddrSuburb { get; private set; }
    public string AddrState { get; private set; }
    /// <summary>
    /// A null postcode becomes 0, and the "####" format prints 0 as an empty string, so a missing
    /// postcode shows as blank while 3000 prints as "3000".
    /// </summary>
    public string AddrPostcode { get; private set; }

    /// <summary>
    /// Unlike the postcodes, a null ABN is printed as "0".
    /// </summary>
    public string GrowerABN { get; private set; }
    public string GrowerPhone { get; private set; }

    public string AccountName { get; private set; }
    public string AccountBank { get; private set; }
    public string AccountBSB { get; private set; }
    public string AccountNumber { get; private set; }

    /// <summary>
    /// The customer block uses the customer's delivery-address fields, not a separate billing
    /// address.
    /// </summary>
    public string CustomerName { get; private set; }
    public string CustomerStreet { get; private set; }
    public string CustomerSuburb { get; private set; }
    public string CustomerState { get; private set; }
    public string CustomerPostcode { get; private set; }

    /// <summary>
    /// Filled from the delivery customer with the same fields as the customer block.
    /// </summary>
    public string DeliveryName { get; private set; }
    public string DeliveryStreet { get; private set; }
    public string DeliverySuburb { get; private set; }
    public string DeliveryState { get; private set; }
    public string DeliveryPostcode { get; private set; }

    public string Creator { get; set; }     // aka salesperson
    /// <summary>
    /// Holds the sale's GrowerSaleId as text.
    /// </summary>
    public string DisplayNumber { get; set; }
    public DateTime SaleDate { get; set; }
    public DateTime DeliveryDate { get; set; }
    /// <summary>
    /// Filled as an array in FromSale, so each count below runs over the same converted pallets.
    /// </summary>
    public IEnumerable<PalletDisplayViewModel> Pallets { get; private set; }

    /// <summary>
    /// Both counts are worked out again on every read.
    /// </summary>
    public int PalletCount => Pallets.Count();
    /// <summary>
    /// Adds up the tray counts of the pallets, so a sale with no pallets gives 0.
    /// </summary>
    public int TrayCount => Pallets.Sum(a => a.TrayCount);

    /// <summary>
    /// Copied from the sale's Comment field.
    /// </summary>
    public string Comments { get; private set; }
    public string PurchaseOrder { get; private set; }
    /// <summary>
    /// Tray pricings that the sale works out from the same punnet types and cultivars used for the
    /// pallets.
    /// </summary>
    public IEnumerable<TrayPricing> SaleItems { get; private set; }

    #region From

    /// <summary>
    /// The contractor, customer and delivery customer are dereferenced without null checks, so a
    /// missing one throws here.
    /// </summary>
    public static SaleDisplayViewModel FromSale(Sale s, Organisation org, Contractor primaryContractor, Customer customer, Customer deliveryCustomer, IEnumerable<PunnetType> punnets, IEnumerable<Cultivar> cultivars)
    {
#pragma warning disable CS8602, CS8601 // Dereference of a possibly null reference.
      var c = primaryContractor;
      var cust = customer;
      var dcust = deliveryCustomer;

      // Pallets are sorted by DisplayNumber before conversion, so the printed order does not
      // depend on the order they are stored in the sale.
      var p = new SaleDisplayViewModel
      {
        // the "farm"
        GrowerCode = org.Code,
        GrowerShortCode = org.ShortCode,
        GrowerName = org.Name,

        // seller address
        AddrStreet = c.BusinessStreet,
        AddrSuburb = c.BusinessCity,
        AddrState = c.BusinessState,
        AddrPostcode = c.BusinessPostcode.GetValueOrDefault().ToString("####"),

        GrowerABN = c.ABN.GetValueOrDefault().ToString(),
        GrowerPhone = c.BusinessPhone,

        AccountName = "accName??",
        AccountBank = "bank?",
        AccountBSB = "bsb?",
        AccountNumber = "acc#?",

        CustomerName = cust.Name,
        CustomerStreet = cust.AddrDeliveryStreet,
        CustomerSuburb = cust.AddrDeliverySuburb,
        CustomerState = cust.AddrDeliveryState,
        CustomerPostcode = cust.AddrDeliveryPostcode.GetValueOrDefault().ToString("####"),

        DeliveryName = dcust.Name,
        DeliveryStreet = dcust.AddrDeliveryStreet,
        DeliverySuburb = dcust.AddrDeliverySuburb,
        DeliveryState = dcust.AddrDeliveryState,
        DeliveryPostcode = dcust.AddrDeliveryPostcode.GetValueOrDefault().ToString("####"),

        Creator = s.Creator,
        DisplayNumber = s.GrowerSaleId.ToString(),
        SaleDate = s.SaleDate,
        DeliveryDate = s.DeliveryDate,

        Pallets = s.Pallets.OrderBy(a => a.DisplayNumber)
                           .Select(p => PalletDisplayViewModel.FromPallet(p, org, punnets, cultivars)).ToArray(),

        Comments = s.Comment,
        PurchaseOrder = s.PurchaseOrder,
        SaleItems = s.GetTrayPricings(punnets, cultivars),
      };

      return p;
#pragma warning restore CS8602, CS8601 // Dereference of a possibly null reference.
    }

    #endregion From
  }
}
