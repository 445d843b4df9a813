/*
 * Wraps one SalePayment for editing in a bound view: the view changes date, amount and comment
 * held in fields, while ids and ModifiedAt read through to the record. Amount can be set as a
 * decimal or as text, and both routes keep the pair in step and raise change notices. Save
 * replaces the record and returns an added event for the owning sale; Delete returns a deleted
 * event by payment id.
 */
using System;
using System.Collections.Generic;
using Yummy.Types;

namespace Yummy.Sales
{
  public class SalePaymentVM : BindableBase
  {
    SalePayment record;
    Guid saleGuid;
    string comment;

    DateTime? paymentDate;
    decimal? amount;
    string amountText;

    public SalePaymentVM( SalePayment record, Guid saleGuid )
    {
      this.record = record;
      this.saleGuid = saleGuid;
      loadProperties(record);
    }

    public string Comment
    {
      get => comment;
      set
      {
        comment = value;
        OnPropertyChanged(nameof(Comment));
      }
    }

    public DateTime? PaymentDate
    {
      get => paymentDate;
      set
      {
        paymentDate = value;
        OnPropertyChanged(nameof(PaymentDate));
      }
    }

    public string AmountText
    {
      get { return amountText; }
      set { setAmountTextFromUI(value); }
    }
    public decimal? Amount
    {
      get { return amount; }
      set { setAmount(value); }
    }

    public int? SalePaymentId => record.SalePaymentId;

    public int SaleId => record.SaleId;

    public DateTimeOffset ModifiedAt => record.ModifiedAt;

    /// <summary>
    /// Delete reads SalePaymentId.Value, so it needs this to be true; Save keeps the record's id,
    /// so a payment without one stays undeletable here.
    /// </summary>
    public bool CanDelete => record.SalePaymentId.HasValue;

    void loadProperties(SalePayment p)
    {
      setAmount(p.Amount);
      paymentDate = p.PaymentDate;
      comment = p.Comment;
    }
    void setAmount(decimal? amount)
    {
      this.amount = amount;
      amountText = this.amount.HasValue ? amount.Value.ToString("N2") : "";
      raise();
    }
    void setAmountTextFromUI(string s)
    {
      decimal pd;
      if (decimal.TryParse(s, out pd))
      {
        amount = pd;
      }
      else
      {
        amount = null;
      }
      // Unparsable text leaves both amount and text null, whereas setAmount shows an empty string
      // for a null amount.
      amountText = amount?.ToString("N2");
      raise();
    }
    public SalePaymentAddedEvent Save()
    {
      // Throws if PaymentDate or Amount is null, e.g. after AmountText was given unparsable text;
      // ModifiedAt is stamped with the current time.
      var newRec = new SalePayment(record.SalePaymentId,record.SaleId, PaymentDate.Value, Amount.Value, Comment, DateTimeOffset.Now);
      record = newRec;
      return new SalePaymentAddedEvent(Guid.NewGuid(), saleGuid, newRec);
    }

    public SalePaymentDeletedEvent Delete()
    {
      return new SalePaymentDeletedEvent(Guid.NewGuid(), saleGuid, SalePaymentId.Value );
    }

    void raise()
    {
      OnPropertyChanged(nameof(AmountText));
      OnPropertyChanged(nameof(Amount));
      OnPropertyChanged(nameof(Comment));
      OnPropertyChanged(nameof(PaymentDate));
      OnPropertyChanged(nameof(ModifiedAt));
    }
    public static IEnumerable<SalePaymentVM> FromRecords(IEnumerable<SalePayment> records, Guid saleGuid)
    {
      var list = new List<SalePaymentVM>();
      foreach (var r in records)
      {
        var vm = new SalePaymentVM(r, saleGuid);
        list.Add(vm);
      }

      return list;
    }
  }

}
