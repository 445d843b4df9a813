/*
 * Keeps contract growers in memory, keyed by their Id.
 */
using Yummy.List;

namespace GalviVan.DataStore
{
    public class ContractGrowerMemoryStore : BasicMemStore<ContractGrower, int>
    {
        public ContractGrowerMemoryStore() : base(a => a.Id)
        {
        }
    }
}
