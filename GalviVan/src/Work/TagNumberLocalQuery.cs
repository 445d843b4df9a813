/*
 * TagNumber local query keyed by int; all behaviour comes from SimpleLocalQuery with the given
 * stores.
 */
using GalviVan.DataStore;
using Yummy.Work;

namespace GalviVan.Work;

public class TagNumberLocalQuery : SimpleLocalQuery<TagNumber,int>
{
    public TagNumberLocalQuery(IBasicDatastore<TagNumber> datastore, IMemoryStore<TagNumber,int> memstore ):base(datastore, memstore )
    {
    }
}
