/*
 * Exposes ContractGrower records keyed by int through SimpleLocalQuery, passing the given
 * datastore and memory store to the base constructor unchanged.
 */
using Nito.AsyncEx;
using GalviVan.DataStore;
using Yummy.List;
using Yummy.Logging;
using Yummy.Types;

namespace GalviVan.Lists
{
    public class ContractGrowerLocalQuery : SimpleLocalQuery<ContractGrower, int>
    {
        public ContractGrowerLocalQuery(IBasicDatastore<ContractGrower> datastore, IMemoryStore<ContractGrower, int> memstore) : base(datastore, memstore)
        {
        }
    }
}
