/*
 * Carries the header details of a sale (type, customer, delivery customer, purchase order, dates
 * and comment) in fields fixed at construction, except the sale id, which SetSaleId can overwrite
 * at any time.
 */
using System;

namespace Yummy.Sales
{
  public class SalePrimeInfo
  {
    /// <summary>
    /// Not readonly, unlike the other fields, because SetSaleId replaces it.
    /// </summary>
    int saleId;
    private readonly Guid saleGuid;
    private readonly int saleTypeId;
    private readonly string creator;
    private readonly int customerId;
    private readonly int? deliverToCustomer;
    private readonly string purchaseOrder;
    private readonly DateTime saleDate;
    private readonly string comment;
    private readonly DateTime deliveryDate;

    public SalePrimeInfo(int saleId, Guid saleGuid, int saleTypeId, string creator, int customerId, int? deliverToCustomer, string purchaseOrder, DateTime saleDate, string comment, DateTime deliveryDate)
    {
      this.saleId = saleId;
      this.saleGuid = saleGuid;
      this.saleTypeId = saleTypeId;
      this.creator = creator;
      this.customerId = customerId;
      this.deliverToCustomer = deliverToCustomer;
      this.purchaseOrder = purchaseOrder;
      this.saleDate = saleDate;
      this.comment = comment;
      this.deliveryDate = deliveryDate;
    }

    public int SaleId => saleId;

    public Guid SaleGuid => saleGuid;

    public int SaleTypeId => saleTypeId;

    public string Creator => creator;

    public int CustomerId => customerId;

    public int? DeliverToCustomer => deliverToCustomer;

    public string PurchaseOrder => purchaseOrder;

    public DateTime SaleDate => saleDate;

    public string Comment => comment;

    /// <summary>
    /// Not nullable here, so a delivery date must be supplied even though SaleDto allows none.
    /// </summary>
    public DateTime DeliveryDate => deliveryDate;

    public void SetSaleId(int id)
    {
      saleId = id;
    }
  }
}
