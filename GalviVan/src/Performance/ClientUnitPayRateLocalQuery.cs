/*
 * Supplies the base local query with a client unit pay rate datastore and memory store, keyed by a
 * five-part tuple, and adds no behaviour of its own.
 */
using GalviVan.DataStore;
using Yummy.Performance;

namespace GalviVan.Performance
{
    public class ClientUnitPayRateLocalQuery : SimpleLocalQuery<ClientUnitPayRate, (int, string, int, string, string)>
    {
        public ClientUnitPayRateLocalQuery(IBasicDatastore<ClientUnitPayRate> datastore, IMemoryStore<ClientUnitPayRate, (int, string, int, string, string)> memstore) : base(datastore, memstore)
        {
        }
    }
}
