/*
 * Builds the contract grower list as a pair: a local query over a datastore at dbPath and a memory
 * store, and a sync slave given those same two store instances plus a web query, the API client
 * and the offline and refresh limits. Each Create call makes a fresh, unshared set. No event
 * subscription is offered here, and nothing from Create is kept in a field.
 */
using System;
using GalviVan.DataStore;
using GalviVan.Sync;
using Yummy.Logging;
using Yummy.Sync;

namespace GalviVan.Lists
{
    public class ContractGrowerDataFactory
    {
        private readonly string dbPath;
        private readonly YummyWebApiClient apiClient;
        private readonly ILoggerFacade logger;
        private readonly TimeSpan maxTimeOffline;
        private readonly TimeSpan refreshPeriod;
        private readonly string thingTitle;

        /// <summary>
        /// thingTitle defaults to "Growers" and is passed unchanged to the sync slave.
        /// </summary>
        public ContractGrowerDataFactory(string dbPath, YummyWebApiClient apiClient, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, string thingTitle = "Growers")
        {
            this.dbPath = dbPath;
            this.apiClient = apiClient;
            this.logger = logger;
            this.maxTimeOffline = maxTimeOffline;
            this.refreshPeriod = refreshPeriod;
            this.thingTitle = thingTitle;
        }

        public (ContractGrowerLocalQuery, ISyncSlave) Create()
        {
            var datastore = new ContractGrowerDataStore(dbPath, logger);
            var memstore = new ContractGrowerMemoryStore();
            var webQuery = new ContractGrowerWebQuery(apiClient);
            var localQuery = new ContractGrowerLocalQuery(datastore, memstore);
            var syncSlave = new ContractGrowerSyncSlave(datastore, memstore, apiClient, webQuery, logger, maxTimeOffline, refreshPeriod, thingTitle);
            return (localQuery, syncSlave);
        }
    }
}
