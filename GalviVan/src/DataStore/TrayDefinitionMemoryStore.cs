/*
 * Memory store of tray definitions keyed by their integer Id.
 */
namespace GalviVan.DataStore;

using Yummy.Types;
using Yummy.Picking;

public class TrayDefinitionMemoryStore : BasicMemStore<TrayDefinition, int>
{
    public TrayDefinitionMemoryStore() : base(a => a.Id) { }
}
