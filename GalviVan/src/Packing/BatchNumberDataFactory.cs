/*
 * Builds the batch-number data stack from stored settings: a datastore opened on dbPath, an
 * in-memory store and a web query over the API client. These are wired into a local query for
 * reads and a sync slave that shares the same datastore, memory store and web query. Create must
 * run before RegisterEvents, since RegisterEvents subscribes the local query that Create keeps in
 * a field, and that field is null until then. Each Create call makes new stores and overwrites the
 * kept query, so later subscriptions use only the latest one.
 */
using Yummy.Central;
using GalviVan.DataStore;
using GalviVan.Sync;
using Yummy.Logging;
using Yummy.Packing;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Packing
{
    public class BatchNumberDataFactory
    {
        /// <summary>
        /// keepWindow goes to both the datastore and the sync slave, keepInMemoryWindow only to the
        /// memory store, and maxTimeOffline and refreshPeriod only to the sync slave.
        /// </summary>
        public BatchNumberDataFactory(string dbPath
                                      , YummyWebApiClient apiClient
                                      , ILoggerFacade logger
                                      , TimeSpan maxTimeOffline
                                      , TimeSpan refreshPeriod
                                      , TimeSpan keepWindow
                                      , TimeSpan keepInMemoryWindow
                                      , string thingTitle = "Batch numbers")
        {
            this.dbPath = dbPath;
            this.apiClient = apiClient;
            this.logger = logger;
            this.maxTimeOffline = maxTimeOffline;
            this.refreshPeriod = refreshPeriod;
            this.keepWindow = keepWindow;
            this.keepInMemoryWindow = keepInMemoryWindow;
            this.thingTitle = thingTitle;
        }

        public (BatchNumberLocalQuery, ISyncSlave) Create()
        {
            var localstore = new BatchNumberDatastore(dbPath, logger, keepWindow);
            var memstore = new BatchNumberMemStore(keepInMemoryWindow);
            var webQuery = new BatchNumberWebQuery(apiClient);

            localQuery = new BatchNumberLocalQuery(localstore, webQuery, memstore);

            var syncSlave = new BatchNumberSyncSlave(localstore, memstore, apiClient, webQuery, logger, maxTimeOffline, refreshPeriod, keepWindow, thingTitle);

            return (localQuery, syncSlave);
        }

        public void RegisterEvents(IMessageStream messageStream)
        {
            messageStream.Subscribe<BatchNumberCreatedEvent>(localQuery);
            messageStream.Subscribe<BatchNumberGotIdOperation>(localQuery);
        }

        private YummyWebApiClient apiClient;
        private ILoggerFacade logger;
        private string dbPath;
        private TimeSpan maxTimeOffline;
        private TimeSpan refreshPeriod;
        private TimeSpan keepWindow;
        private TimeSpan keepInMemoryWindow;
        private string thingTitle;
        private BatchNumberLocalQuery? localQuery;
    }
}
