/*
 * Binds the shared local query base to block rows keyed by int, adding no behaviour.
 */
using Yummy.Agronomy;
using GalviVan.DataStore;
using Yummy.Types;

namespace GalviVan.Agronomy;

public class BlockRowLocalQuery : SimpleLocalQuery<BlockRow, int>
{
    public BlockRowLocalQuery(IBasicDatastore<BlockRow> datastore, IMemoryStore<BlockRow, int> memstore) : base(datastore, memstore)
    {
    }   
}
