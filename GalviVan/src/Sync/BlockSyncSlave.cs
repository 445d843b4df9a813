/*
 * Specialises the regular sync slave for Block records keyed by int; its constructor forwards
 * store, memory store, client, query, logger, offline and refresh spans, keep window and title
 * unchanged.
 */
using System;
using Yummy.Agronomy;
using GalviVan.DataStore;
using Yummy.Logging;
using Yummy.Sync;

namespace GalviVan.Sync;

public class BlockSyncSlave : RegularSyncSlave<Block, int>
{
    public BlockSyncSlave(IRegularDatastore<Block, int> store,
        IRegularMemoryStore<Block, int> memstore,
        YummyWebApiClient webApiClient,
        IRegularQuery<Block, int> query,
        ILoggerFacade logger,
        TimeSpan maxTimeOffline,
        TimeSpan refreshPeriod,
        TimeSpan keepWindow,
        string title) :
        base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, keepWindow, title)
    {
    }
}
