/*
 * Exposes locations keyed by int through SimpleLocalQuery, passing the datastore and memory store
 * straight to the base constructor.
 */
using Nito.AsyncEx;
using GalviVan.DataStore;
using Yummy.List;
using Yummy.Logging;
using Yummy.Types;

namespace GalviVan.Lists
{
    public class LocationLocalQuery(IBasicDatastore<Location> datastore, IMemoryStore<Location, int> memstore) : SimpleLocalQuery<Location, int>(datastore, memstore)
    {
    }
}
