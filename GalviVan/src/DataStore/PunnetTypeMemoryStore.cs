/*
 * Keeps punnet types in memory, keyed by their PunnetTypeId.
 */
using Yummy.List;

namespace GalviVan.DataStore
{
    public class PunnetTypeMemoryStore : BasicMemStore<PunnetType, int>
    {
        public PunnetTypeMemoryStore() : base(a => a.PunnetTypeId)
        {
        }
    }
}
