/*
 * Describes a kind of sale charge by id, description and whether it is taxable, and supplies a
 * default list of seven types; ToString returns the description so a bound list shows readable
 * names.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Yummy.Sales
{
  // loosely corresponds to SaleChargeTypes table
  public class SaleChargeType
  {
    public SaleChargeType(int id, string description, bool taxable)
    {
      Id = id;
      Description = description;
      Taxable = taxable;
    }

    public int Id { get; }
    public string Description { get; }
    public bool Taxable { get; }
    public override string ToString()
    {
      return Description;
    }

    /// <summary>
    /// Builds a new collection on each call, so a caller can change it without affecting others.
    /// </summary>
    public static IEnumerable<SaleChargeType> GetDefaultList()
    {
      return new ObservableCollection<SaleChargeType>
        {
          new SaleChargeType(1, "Freight", true ),
          new SaleChargeType(2, "Royalties", false ),
          new SaleChargeType(3, "GST", false ),
          new SaleChargeType(4, "Brarovan crates", true ),
          new SaleChargeType(5, "Loan repayment", false ),
          new SaleChargeType(6, "Commission", true ),
          new SaleChargeType(7, "Customer rebate", true ),
        };
    }
  }
}
