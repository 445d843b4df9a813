/*
 * Assembles the cultivar list from one datastore at dbPath and one memory store, shared by a local
 * query and by a sync slave that also holds a web query, the API client and the offline and
 * refresh limits. Create returns both and keeps the query. RegisterEvents then points cultivar
 * added, edited and deleted operations at that query, so Create must run first.
 */
using System;
using Yummy.Agronomy.Messages;
using GalviVan.DataStore;
using GalviVan.Sync;
using Yummy.Logging;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Lists
{
    public class CultivarDataFactory
    {
        private readonly string dbPath;
        private readonly YummyWebApiClient apiClient;
        private readonly ILoggerFacade logger;
        private readonly TimeSpan maxTimeOffline;
        private readonly TimeSpan refreshPeriod;
        private readonly string thingTitle;
        /// <summary>
        /// Set by Create and overwritten on each call; null before the first call.
        /// </summary>
        private CultivarLocalQuery localQuery;

        public CultivarDataFactory(string dbPath, YummyWebApiClient apiClient, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, string thingTitle = "Cultivars")
        {
            this.dbPath = dbPath;
            this.apiClient = apiClient;
            this.logger = logger;
            this.maxTimeOffline = maxTimeOffline;
            this.refreshPeriod = refreshPeriod;
            this.thingTitle = thingTitle;
        }

        public (CultivarLocalQuery, ISyncSlave) Create()
        {
            var datastore = new CultivarDataStore(dbPath, logger);
            var memstore = new CultivarMemoryStore();
            var webQuery = new CultivarWebQuery(apiClient);
            localQuery = new CultivarLocalQuery(datastore, memstore);
            // The sync slave receives the same datastore and memstore objects as the local query,
            // not copies made here.
            var syncSlave = new CultivarSyncSlave(datastore, memstore, apiClient, webQuery, logger, maxTimeOffline, refreshPeriod, thingTitle);
            return (localQuery, syncSlave);
        }

        public void RegisterEvents(IMessageStream messageStream)
        {
            // Subscribes the query from the most recent Create to each of the three cultivar
            // operations; a query from an earlier Create is not subscribed by this call.
            messageStream.Subscribe<CultivarAddedOperation>(localQuery);
            messageStream.Subscribe<CultivarEditedOperation>(localQuery);
            messageStream.Subscribe<CultivarDeletedOperation>(localQuery);
        }
    }
}
