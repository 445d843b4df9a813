/*
 * Builds the local-read and synchronisation pair for blocks. Create makes a datastore at dbPath, a
 * memory store and a web query, with both stores bounded by keepWindow. The same storage instances
 * go to both the returned local query and the sync slave.
 */
using System;
using Yummy.Agronomy;
using GalviVan.DataStore;
using GalviVan.Sync;
using Yummy.Logging;
using Yummy.Sync;

namespace GalviVan.Agronomy;

public class BlockDataFactory(string dbPath, YummyWebApiClient apiClient, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, TimeSpan keepWindow, string thingTitle = "Blocks") : ISimpleDataFactory<Block, int>
{
    private string dbPath = dbPath;
    private YummyWebApiClient apiClient = apiClient;
    private ILoggerFacade logger = logger;
    private TimeSpan maxTimeOffline = maxTimeOffline;
    private TimeSpan refreshPeriod = refreshPeriod;
    private readonly TimeSpan keepWindow = keepWindow;
    private readonly string thingTitle = thingTitle;
    
    /// <summary>
    /// Replaced on every Create call, so it holds only the query from the most recent call.
    /// </summary>
    private BlockLocalQuery localQuery;

    public (SimpleLocalQuery<Block, int> localQuery, ISyncSlave syncer) Create()
    {
        var datastore = new BlockDatastore(dbPath, logger, keepWindow);
        var memstore = new BlockMemoryStore(keepWindow);
        var regQuery = new BlockWebQuery(apiClient, logger);

        localQuery = new BlockLocalQuery(datastore, memstore);
        var syncSlave = new BlockSyncSlave(datastore, memstore, apiClient, regQuery, logger, maxTimeOffline, refreshPeriod, keepWindow, thingTitle); 

        return (localQuery, syncSlave);
    }

}
