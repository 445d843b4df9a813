/*
 * Holds the settings for the worker tag history data path and builds it on demand. Create makes a
 * datastore, a memory store and a web query, gives the datastore and memory store to both a local
 * query and a sync slave, and keeps the local query. RegisterEvents then subscribes that kept
 * query to pick record events, so it depends on Create having been called first; until then
 * historyLocalQuery is null.
 */
using GalviVan.DataStore;
using GalviVan.Sync;
using Yummy.Logging;
using Yummy.Picking;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Work
{
    public class WorkerTagHistoryDataFactory
    {
        private readonly string dbPath;
        private readonly YummyWebApiClient apiClient;
        private readonly ILoggerFacade logger;
        private readonly TimeSpan maxTimeOffline;
        private readonly TimeSpan refreshPeriod;
        private readonly TimeSpan keepWindow;
        private readonly TimeSpan keepInMemoryWindow;
        private readonly string thingTitle;
        /// <summary>
        /// Set by Create and overwritten on each call, so only the most recent local query can be
        /// subscribed.
        /// </summary>
        private WorkerTagHistoryLocalQuery? historyLocalQuery;

        public WorkerTagHistoryDataFactory(string dbPath, YummyWebApiClient apiClient, ILoggerFacade logger, TimeSpan maxTimeOffline,
            TimeSpan refreshPeriod, TimeSpan keepWindow, TimeSpan keepInMemoryWindow, string thingTitle = "Worker tag history")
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


        public (SeriousLocalQuery<WorkerTagLocalHistory, Guid>, ISyncSlave) Create()
        {
            // keepWindow bounds the datastore and the slave, while keepInMemoryWindow bounds only
            // the memory store.
            var db = new WorkerTagHistoryDataStore(dbPath, logger, keepWindow);
            var mem = new WorkerTagHistoryMemoryStore(keepInMemoryWindow);
            var webQuery = new WorkerTagHistoryWebQuery(apiClient);
            historyLocalQuery = new WorkerTagHistoryLocalQuery(db, mem);
            ISyncSlave slave = new WorkerTagLocalHistorySyncSlave(db, mem, apiClient, webQuery, logger, maxTimeOffline, refreshPeriod, keepWindow, thingTitle);
            return (historyLocalQuery, slave);
        }

        public void RegisterEvents(IMessageStream messageStream)
        {
            messageStream.Subscribe<PickRecordAddedEvent>(historyLocalQuery);
        }
    }
}
