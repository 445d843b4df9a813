/*
 * Creates the division list pieces: a datastore at dbPath and a memory store, both passed to a
 * local query and to a sync slave that also receives a web query over the API client and the
 * offline and refresh limits. Create returns the query and slave together and keeps nothing, so
 * every call yields an independent set.
 */
using System;
using GalviVan.DataStore;
using GalviVan.Sync;
using Yummy.Logging;
using Yummy.Sync;

namespace GalviVan.Lists
{
    public class DivisionDataFactory
    {
        private readonly string dbPath;
        private readonly YummyWebApiClient apiClient;
        private readonly ILoggerFacade logger;
        private readonly TimeSpan maxTimeOffline;
        private readonly TimeSpan refreshPeriod;
        private readonly string thingTitle;

        /// <summary>
        /// thingTitle defaults to "Division" and only reaches the sync slave.
        /// </summary>
        public DivisionDataFactory(string dbPath, YummyWebApiClient apiClient, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, string thingTitle = "Division")
        {
            this.dbPath = dbPath;
            this.apiClient = apiClient;
            this.logger = logger;
            this.maxTimeOffline = maxTimeOffline;
            this.refreshPeriod = refreshPeriod;
            this.thingTitle = thingTitle;
        }

        public (DivisionLocalQuery, ISyncSlave) Create()
        {
            var datastore = new DivisionDataStore(dbPath, logger);
            var memstore = new DivisionMemoryStore();
            var webQuery = new DivisionWebQuery(apiClient);
            var localQuery = new DivisionLocalQuery(datastore, memstore);
            var syncSlave = new DivisionSyncSlave(datastore, memstore, apiClient, webQuery, logger, maxTimeOffline, refreshPeriod, thingTitle);
            return (localQuery, syncSlave);
        }
    }
}
