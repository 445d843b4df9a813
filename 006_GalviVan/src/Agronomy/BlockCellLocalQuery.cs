using Telvovo.Agronomy;
using GalviVan.DataStore;
using Telvovo.Types;

namespace GalviVan.Agronomy;

public class BlockCellLocalQuery : SimpleLocalQuery<BlockCell, int>
{
    public BlockCellLocalQuery(IBasicDatastore<BlockCell> datastore, IMemoryStore<BlockCell, int> memstore) : base(datastore, memstore)
    {
    }   
}
