/*
 * Builds the local-read and synchronisation pair for block cells. Create makes a datastore at
 * dbPath, a memory store and a web query, with both stores bounded by keepWindow. It then hands
 * the same two storage instances to the returned local query and to the sync slave, so both work
 * on shared storage.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Yummy.Agronomy;
using GalviVan.DataStore;
using GalviVan.Sync;
using Yummy.Logging;
using Yummy.Sync;

namespace GalviVan.Agronomy;

public class BlockCellDataFactory(string dbPath, YummyWebApiClient apiClient, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, TimeSpan keepWindow, string thingTitle = "Block cells") : ISimpleDataFactory<BlockCell, int>
{
    private string dbPath = dbPath;
    private YummyWebApiClient apiClient = apiClient;
    private ILoggerFacade logger = logger;
    private TimeSpan maxTimeOffline = maxTimeOffline;
    private TimeSpan refreshPeriod = refreshPeriod;
    private readonly TimeSpan keepWindow = keepWindow;
    private readonly string thingTitle = thingTitle;

    /// <summary>
    /// Set by each Create call. Every call builds new instances and replaces whatever query an
    /// earlier call left here.
    /// </summary>
    private BlockCellLocalQuery localQuery;

    public (SimpleLocalQuery<BlockCell, int> localQuery, ISyncSlave syncer) Create()
    {
        var datastore = new BlockCellDatastore(dbPath, logger, keepWindow);
        var memstore = new BlockCellMemoryStore(keepWindow);
        var regQuery = new BlockCellWebQuery(apiClient, logger);

        localQuery = new BlockCellLocalQuery(datastore, memstore);
        var syncSlave = new BlockCellSyncSlave(datastore, memstore, apiClient, regQuery, logger, maxTimeOffline, refreshPeriod, keepWindow, thingTitle);

        return (localQuery, syncSlave);
    }

}
