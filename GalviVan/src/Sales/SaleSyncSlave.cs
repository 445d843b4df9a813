/*
 * Binds the generic sync slave to sales keyed by int. It passes the stores, web client, query,
 * logger, timing spans and title straight to the base constructor.
 */
using GalviVan.DataStore;
using GalviVan.Sync;
using Yummy.Sales;
using Yummy.Logging;
using Yummy.Sync;

namespace GalviVan.Sales;

public class SaleSyncSlave : RegularSyncSlave<Sale, int>
{
    public SaleSyncSlave(IRegularDatastore<Sale, int> store, IRegularMemoryStore<Sale, int> memstore, YummyWebApiClient webApiClient, IRegularQuery<Sale, int> query, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, TimeSpan keepWindow, string title) : base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, keepWindow, title)
    {
    }
}
