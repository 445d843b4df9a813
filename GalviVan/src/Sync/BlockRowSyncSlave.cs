/*
 * Specialises the regular sync slave for BlockRow records keyed by int; the constructor adds no
 * logic and hands all nine arguments, including the keep window, to the base in the same order.
 */
using System;
using Yummy.Agronomy;
using GalviVan.DataStore;
using Yummy.Logging;
using Yummy.Sync;

namespace GalviVan.Sync;

public class BlockRowSyncSlave : RegularSyncSlave<BlockRow, int>
{
    public BlockRowSyncSlave(IRegularDatastore<BlockRow, int> store,
        IRegularMemoryStore<BlockRow, int> memstore,
        YummyWebApiClient webApiClient,
        IRegularQuery<BlockRow, int> query,
        ILoggerFacade logger,
        TimeSpan maxTimeOffline,
        TimeSpan refreshPeriod,
        TimeSpan keepWindow,
        string title) :
        base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, keepWindow, title)
    {
    }
}
