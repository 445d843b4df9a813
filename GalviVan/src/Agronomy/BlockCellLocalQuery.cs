/*
 * Binds the shared local query base to block cells keyed by int, adding no behaviour.
 */
using Yummy.Agronomy;
using GalviVan.DataStore;
using Yummy.Types;

namespace GalviVan.Agronomy;

public class BlockCellLocalQuery : SimpleLocalQuery<BlockCell, int>
{
    public BlockCellLocalQuery(IBasicDatastore<BlockCell> datastore, IMemoryStore<BlockCell, int> memstore) : base(datastore, memstore)
    {
    }   
}
