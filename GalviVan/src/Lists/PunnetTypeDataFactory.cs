/*
 * Builds the punnet type data stack: a datastore at dbPath, a memory store and a web query, plus a
 * local query and a sync slave that both use the same datastore and memory store. Create must run
 * before RegisterEvents, because RegisterEvents subscribes the localQuery field, which only Create
 * assigns.
 */
using System;
using GalviVan.DataStore;
using GalviVan.Sync;
using Yummy.List;
using Yummy.Logging;
using Yummy.Packing;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Lists
{
    public class PunnetTypeDataFactory
    {
        private readonly string dbPath;
        private readonly YummyWebApiClient apiClient;
        private readonly ILoggerFacade logger;
        private readonly TimeSpan maxTimeOffline;
        private readonly TimeSpan refreshPeriod;
        private readonly string thingTitle;
        /// <summary>
        /// Create sets this field and RegisterEvents reads it; each call to Create replaces it, so
        /// events are subscribed to the most recently built local query.
        /// </summary>
        private PunnetTypeLocalQuery localQuery;

        public PunnetTypeDataFactory(string dbPath, YummyWebApiClient apiClient, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, string thingTitle = "Punnet type")
        {
            this.dbPath = dbPath;
            this.apiClient = apiClient;
            this.logger = logger;
            this.maxTimeOffline = maxTimeOffline;
            this.refreshPeriod = refreshPeriod;
            this.thingTitle = thingTitle;
        }

        public (PunnetTypeLocalQuery LocalQ, ISyncSlave SyncS) Create()
        {
            var dataStore = new PunnetTypeDataStore(dbPath, logger);
            var memoryStore = new PunnetTypeMemoryStore();
            var webQuery = new PunnetTypeWebQuery(apiClient);
            localQuery = new PunnetTypeLocalQuery(dataStore, memoryStore, webQuery);
            // The sync slave receives the same datastore and memory store instances as the local
            // query, so both work on one pair of stores.
            var syncSlave = new PunnetTypeSyncSlave(dataStore, memoryStore, apiClient, webQuery, logger, maxTimeOffline, refreshPeriod, thingTitle);
            return ( localQuery, syncSlave );
        }

        public void RegisterEvents(IMessageStream mediator)
        {
            // Only info-updated and deleted punnet type messages are routed here, and the local
            // query consumes both kinds.
            mediator.Subscribe<PunnetTypeInfoUpdatedOperation>(localQuery);
            mediator.Subscribe<PunnetTypeDeletedOperation>(localQuery);
        }
    }
}
