/*
 * Exposes fruit sizes keyed by string through SimpleLocalQuery as an IFruitSizeQuery, and adds no
 * behaviour of its own.
 */
using Nito.AsyncEx;
using GalviVan.DataStore;
using Yummy.List;
using Yummy.Types;

namespace GalviVan.Lists
{
    public class FruitSizeLocalQuery(IBasicDatastore<FruitSize> datastore, IMemoryStore<FruitSize, string> memstore) : SimpleLocalQuery<FruitSize, string>(datastore, memstore), IFruitSizeQuery
    {
    }
}
