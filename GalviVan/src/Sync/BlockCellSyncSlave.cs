/*
 * Specialises the regular sync slave for BlockCell records keyed by int; the constructor adds
 * nothing and passes store, memory store, client, query, logger, both time spans, keep window and
 * title to the base in order.
 */
using System;
using Yummy.Agronomy;
using GalviVan.DataStore;
using Yummy.Logging;
using Yummy.Sync;

namespace GalviVan.Sync;

public class BlockCellSyncSlave : RegularSyncSlave<BlockCell, int>
{
    public BlockCellSyncSlave(IRegularDatastore<BlockCell, int> store,
        IRegularMemoryStore<BlockCell, int> memstore,
        YummyWebApiClient webApiClient,
        IRegularQuery<BlockCell, int> query,
        ILoggerFacade logger,
        TimeSpan maxTimeOffline,
        TimeSpan refreshPeriod,
        TimeSpan keepWindow,
        string title) :
        base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, keepWindow, title)
    {
    }
}
