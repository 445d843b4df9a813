/*
 * Exposes tray definitions keyed by int through SimpleLocalQuery, passing the datastore and memory
 * store straight to the base constructor.
 */
using Nito.AsyncEx;
using GalviVan.DataStore;
using Yummy.Picking;
using Yummy.Logging;
using Yummy.Types;

namespace GalviVan.Lists
{
    public class TrayDefinitionLocalQuery(IBasicDatastore<TrayDefinition> datastore, IMemoryStore<TrayDefinition, int> memstore) : SimpleLocalQuery<TrayDefinition, int>(datastore, memstore)
    {
    }
}
