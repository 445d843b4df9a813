/*
 * Wraps one SaleCharge for editing in a bound view: the view changes amount, type id and
 * description held in fields, while the guid and taxable flag read through to the record. Setting
 * the amount by value or by text keeps the decimal and its two-decimal text in step and raises
 * change notices. Save folds the edits into a new SaleCharge and returns an added event for the
 * owning sale; Delete returns a deleted event keyed by the charge guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yummy.Types;
using System.Collections.ObjectModel;

namespace Yummy.Sales
{
  public class SaleChargeVM : BindableBase
  {
    SaleCharge record;
    Guid saleGuid;
    /// <summary>
    /// A private copy of the given types, so later changes to the caller's sequence do not affect
    /// lookups.
    /// </summary>
    private readonly ObservableCollection<SaleChargeType> chargeTypes;
    string chargeAmountText;
    decimal? chargeAmount;

    string chargeDescriptionText;
    int chargeTypeId;
    public SaleChargeVM( SaleCharge record, Guid saleGuid, IEnumerable<SaleChargeType> chargeTypes)
    {
      this.record = record;
      this.saleGuid = saleGuid;

      this.chargeTypes = new ObservableCollection<SaleChargeType>(chargeTypes);

      loadProperties(record);
    }

    public string ChargeAmountText
    {
      get { return chargeAmountText; }
      set { setChargeAmountTextFromUI(value); }
    }
    public decimal? ChargeAmount
    {
      get { return chargeAmount; }
      set { setChargeAmount(value); }
    }

    public int ChargeTypeId
    {
      get { return chargeTypeId; }
      set
      {
        this.chargeTypeId = value;
        OnPropertyChanged(nameof(ChargeTypeId));
        OnPropertyChanged(nameof(ChargeTypeDescription));
      }
    }

    /// <summary>
    /// Finds the description of the type whose id equals chargeTypeId; null when no type in the
    /// list has that id.
    /// </summary>
    public string ChargeTypeDescription => (from c in chargeTypes 
                                            where c.Id == chargeTypeId 
                                            select c.Description).FirstOrDefault();

    public string Description
    {
      get { return chargeDescriptionText; }
      set
      {
        this.chargeDescriptionText = value;
        OnPropertyChanged(nameof(Description));
      }
    }

    public Guid Guid => record.ChargeGuid;
    /// <summary>
    /// Read from the record, so it does not follow changes to ChargeTypeId.
    /// </summary>
    public bool Taxable => record.Taxable;

    void loadProperties( SaleCharge r )
    {
      setChargeAmount(r.Amount);
      chargeTypeId = r.ChargeTypeId;
      chargeDescriptionText = r.Description;
    }
    void setChargeAmount(decimal? price)
    {
      this.chargeAmount = price;
      chargeAmountText = chargeAmount.HasValue ? chargeAmount.Value.ToString("N2") : "";
      raise();
    }
    /// <summary>
    /// Text that parses as a decimal in the current culture is normalised, e.g. "1234.5" becomes
    /// "1,234.50" under a culture with comma grouping; text that fails to parse leaves both amount
    /// and text null.
    /// </summary>
    void setChargeAmountTextFromUI(string s)
    {
      decimal pd;
      if (decimal.TryParse(s, out pd))
      {
        chargeAmount = pd;
      }
      else
      {
        chargeAmount = null;
      }
      chargeAmountText = chargeAmount?.ToString("N2");
      raise();
    }
    public SaleChargeAddedEvent Save()
    {
      // A null amount is saved as 0; guid, Id, SaleId and Taxable carry over from the previous
      // record, which is then replaced so that later saves build on it.
      var newRec = new SaleCharge(Guid, record.Id, record.SaleId, ChargeTypeId, Description, ChargeAmount.GetValueOrDefault(), record.Taxable);
      record = newRec;
      return new SaleChargeAddedEvent(Guid.NewGuid(), saleGuid, record);
    }
    public SaleChargeDeletedEvent Delete()
    {
      return new SaleChargeDeletedEvent(Guid.NewGuid(), saleGuid, Guid);
    }
    void raise()
    {
      OnPropertyChanged(nameof(ChargeAmountText));
      OnPropertyChanged(nameof(ChargeAmount));
      OnPropertyChanged(nameof(Description)); 
      OnPropertyChanged(nameof(ChargeTypeId));
      OnPropertyChanged(nameof(Taxable));
    }
    public static IEnumerable<SaleChargeVM> FromRecords(IEnumerable<SaleCharge> records, Guid saleGuid, IEnumerable<SaleChargeType> chargeTypes)
    {
      var list = new List<SaleChargeVM>();
      foreach (var r in records)
      {
        var vm = new SaleChargeVM(r, saleGuid, chargeTypes);
        list.Add(vm);
      }

      return list;
    }
  }

}
