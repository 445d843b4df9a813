/*
 * Holds one charge against a sale, with values fixed at construction apart from an Id that may be
 * filled in later. The CHARGETYPE constants give ids 1 to 4, which match the first four entries of
 * SaleChargeType.GetDefaultList.
 */
using Yummy.Types;
using System;

namespace Yummy.Sales
{
  public class SaleCharge
  {
    public const int CHARGETYPE_FREIGHT = 1;
    public const int CHARGETYPE_ROYALTIES = 2;
    public const int CHARGETYPE_GST = 3;
    public const int CHARGETYPE_CRATES = 4;

    public SaleCharge(Guid chargeGuid, int? id, int saleId, int chargeTypeId, string description, decimal amount, bool taxable)
    {
      ChargeGuid = chargeGuid;
      Id = id;
      SaleId = saleId;
      ChargeTypeId = chargeTypeId;
      Description = description;
      Amount = amount;
      Taxable = taxable;
    }

    public Guid ChargeGuid { get; private set; } // unique id for gui list
    public int? Id { get; private set; }
    public int SaleId { get; private set; }
    public int ChargeTypeId { get; private set; }
    public string Description { get; private set; }
    public decimal Amount { get; private set; }
    public bool Taxable { get; private set; }

    /// <summary>
    /// Gives a charge that was built with a null Id its Id; a second call throws and keeps the
    /// first value.
    /// </summary>
    public void ApplyId(int id)
    {
      if (Id.HasValue) { throw new InvalidOperationException("Id is already set"); }
      Id = id;
    }
  }

}
