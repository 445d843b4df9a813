/*
 * Builds the local-read and synchronisation pair for block rows. Create makes a datastore at
 * dbPath, a memory store and a web query, with both stores bounded by keepWindow. One datastore
 * and one memory store are shared between the returned local query and the sync slave.
 */
using Yummy.Agronomy;
using GalviVan.DataStore;
using GalviVan.Sync;
using Yummy.Logging;
using Yummy.Sync;

namespace GalviVan.Agronomy;

public class BlockRowDataFactory(string dbPath, YummyWebApiClient apiClient, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, TimeSpan keepWindow, string thingTitle = "Block rows") : ISimpleDataFactory<BlockRow, int>
{
    private string dbPath = dbPath;
    private YummyWebApiClient apiClient = apiClient;
    private ILoggerFacade logger = logger;
    private TimeSpan maxTimeOffline = maxTimeOffline;
    private TimeSpan refreshPeriod = refreshPeriod;
    private readonly TimeSpan keepWindow = keepWindow;
    private readonly string thingTitle = thingTitle;

    /// <summary>
    /// Overwritten by each Create call, so it only refers to the query from the latest call.
    /// </summary>
    private BlockRowLocalQuery localQuery;

    public (SimpleLocalQuery<BlockRow, int> localQuery, ISyncSlave syncer) Create()
    {
        var datastore = new BlockRowDatastore(dbPath, logger, keepWindow);
        var memstore = new BlockRowMemoryStore(keepWindow);
        var regQuery = new BlockRowWebQuery(apiClient, logger);

        localQuery = new BlockRowLocalQuery(datastore, memstore);
        var syncSlave = new BlockRowSyncSlave(datastore, memstore, apiClient, regQuery, logger, maxTimeOffline, refreshPeriod, keepWindow, thingTitle);

        return (localQuery, syncSlave);
    }

}
