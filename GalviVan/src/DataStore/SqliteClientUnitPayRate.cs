using Yummy.Performance;

namespace GalviVan.DataStore
{
    /// <summary>
    /// Row of the ClientUnitPayRate table; one rate per location, division, unit, activity and
    /// session title.
    /// </summary>
    public class SqliteClientUnitPayRate
    {
        public int LocationId { get; set; }
        public string DivisionCode { get; set; }
        public string UnitName { get; set; }
        public int ActivityId { get; set; }
        public string SessionTitle { get; set; }
        public double Rate { get; set; }
        public int PayBy { get; set; }

        public ClientUnitPayRate ToReal() => new ClientUnitPayRate(LocationId, DivisionCode, UnitName, ActivityId, SessionTitle, Rate, PayBy);
    }
}
