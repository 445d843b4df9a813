/*
 * Keeps locations in memory, keyed by their integer Id.
 */
using Yummy.List;

namespace GalviVan.DataStore
{
    public class LocationMemoryStore : BasicMemStore<Location, int>
    {
        public LocationMemoryStore() : base(a => a.Id)
        {
        }
    }
}
