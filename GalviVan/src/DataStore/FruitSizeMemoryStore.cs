/*
 * Keeps fruit sizes in memory, keyed by their string Id.
 */
using Yummy.List;

namespace GalviVan.DataStore
{
    public class FruitSizeMemoryStore : BasicMemStore<FruitSize, string>
    {
        public FruitSizeMemoryStore() : base(a => a.Id)
        {
        }
    }
}
