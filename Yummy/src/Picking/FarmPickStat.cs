/*
 * Carries one location, division and unit's picked kilograms, outer and inner counts, and
 * per-kilogram, per-outer and per-inner rates, all read-only after construction.
 */
namespace Yummy.Picking
{
    public class FarmPickStat
    {
        public FarmPickStat(string locationName, string divisionCode, string unitName, decimal kgs, decimal outerCount, decimal? innerCount, decimal ratePerKg, decimal ratePerOuter, decimal? ratePerInner)
        {
            LocationName = locationName;
            DivisionCode = divisionCode;
            UnitName = unitName;
            Kgs = kgs;
            OuterCount = outerCount;
            // A zero inner count is stored as null, so null covers both a missing count and a zero
            // one, while kilograms and outer count keep zero.
            InnerCount = innerCount == 0 ? null : innerCount;
            RatePerKg = ratePerKg;
            RatePerOuter = ratePerOuter;
            // Likewise, a zero inner rate becomes null.
            RatePerInner = ratePerInner == 0 ? null : ratePerInner;
        }

        public string LocationName { get; private set; }
        public string DivisionCode { get; private set; }
        public string UnitName { get; private set; }
        public decimal Kgs { get; private set; }
        public decimal OuterCount { get; private set; }
        public decimal? InnerCount { get; private set; }
        public decimal RatePerKg { get; private set; }
        public decimal RatePerOuter { get; private set; }
        public decimal? RatePerInner { get; private set; }
    }
}
