/*
 * Exposes divisions keyed by string through SimpleLocalQuery as an IDivisionQuery, and adds no
 * behaviour of its own.
 */
using Nito.AsyncEx;
using GalviVan.DataStore;
using Yummy.List;
using Yummy.Types;

namespace GalviVan.Lists
{
    public class DivisionLocalQuery(IBasicDatastore<Division> datastore, IMemoryStore<Division, string> memstore) : SimpleLocalQuery<Division, string>(datastore, memstore), IDivisionQuery
    {
    }
}
