/*
 * Keeps cultivars in memory, keyed by their CultivarGuid.
 */
using System;
using Yummy.List;

namespace GalviVan.DataStore
{
    public class CultivarMemoryStore : BasicMemStore<Cultivar, Guid>
    {
        public CultivarMemoryStore() : base(a => a.CultivarGuid)
        {
        }
    }
}
