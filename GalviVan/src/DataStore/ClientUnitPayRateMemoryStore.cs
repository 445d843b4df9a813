/*
 * Keeps client unit pay rates keyed by a five-part tuple of location, division, activity, unit
 * name and session title.
 */
using Yummy.Performance;

namespace GalviVan.DataStore
{
    public class ClientUnitPayRateMemoryStore : BasicMemStore<ClientUnitPayRate, (int locationId, string divisionCode, int activityId, string unitName, string sessionTitle)>
    {
        public ClientUnitPayRateMemoryStore() : base(
            a => (a.LocationId, a.DivisionCode, a.ActivityId, a.UnitName, a.SessionTitle))
        {
        }


    }
}
