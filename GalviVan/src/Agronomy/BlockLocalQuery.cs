/*
 * Binds the shared local query base to blocks keyed by int, adding no behaviour.
 */
using Yummy.Agronomy;
using GalviVan.DataStore;
using Yummy.Types;

namespace GalviVan.Agronomy;

public class BlockLocalQuery : SimpleLocalQuery<Block, int>
{
    public BlockLocalQuery(IBasicDatastore<Block> datastore, IMemoryStore<Block, int> memstore) : base(datastore, memstore)
    {
    }   
}
