/*
 * Holds one payment against a sale, with values fixed at construction apart from a payment id that
 * may start null and be assigned once.
 */
using System;

namespace Yummy.Sales
{
  public class SalePayment
  {
    public SalePayment(int? salePaymentId, int saleId, DateTime paymentDate, decimal amount, string comment, DateTimeOffset modifiedAt)
    {
      SalePaymentId = salePaymentId;
      SaleId = saleId;
      PaymentDate = paymentDate;
      Amount = amount;
      Comment = comment;
      ModifiedAt = modifiedAt;
    }

    public int? SalePaymentId { get; private set; }
    public int SaleId { get; private set; }

    public DateTime PaymentDate { get; private set; }
    public decimal Amount { get; private set; }
    public string Comment { get; private set; }
    public DateTimeOffset ModifiedAt { get; private set; }

    #region ApplyId
    /// <summary>
    /// A second call throws and keeps the id already set.
    /// </summary>
    public void ApplyId(int salePaymentId)
    {
      if (SalePaymentId.HasValue) { throw new InvalidOperationException("SalePaymentId is already set"); }
      SalePaymentId = salePaymentId;
    }
    #endregion
  }

}
