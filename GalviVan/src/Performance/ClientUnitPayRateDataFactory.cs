/*
 * Builds the objects that serve client unit pay rates: one local query for reads and one sync
 * slave that keeps the data current from the web API. Create makes one datastore and one memory
 * store and hands both to the query and to the syncer. Because they share these stores, rows the
 * syncer writes are what the query returns.
 */
using System;
using GalviVan.DataStore;
using Yummy.Sync;
using Yummy.Performance;
using GalviVan.Sync;
using Yummy.Logging;

namespace GalviVan.Performance
{
    public class ClientUnitPayRateDataFactory : ISimpleDataFactory<ClientUnitPayRate, (int, string, int, string, string)>
    {
        readonly string dbPath;
        readonly YummyWebApiClient apiClient;
        readonly ILoggerFacade logger;
        readonly TimeSpan maxTimeOffline;
        readonly TimeSpan refreshPeriod;
        readonly string thingTitle;
        /// <summary>
        /// Set on each Create call, so it always holds the query from the latest call only.
        /// </summary>
        ClientUnitPayRateLocalQuery localQuery;

        public ClientUnitPayRateDataFactory(string dbPath, YummyWebApiClient apiClient, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, string thingTitle = "Unit rates")
        {
            this.dbPath = dbPath;
            this.apiClient = apiClient;
            this.logger = logger;
            this.maxTimeOffline = maxTimeOffline;
            this.refreshPeriod = refreshPeriod;
            this.thingTitle = thingTitle;
        }

        /// <summary>
        /// Each call builds new stores, so two calls give two independent query and syncer pairs
        /// that share no data.
        /// </summary>
        public (SimpleLocalQuery<ClientUnitPayRate, (int, string, int, string, string)> localQuery, ISyncSlave syncer) Create()
        {
            var datastore = new ClientUnitPayRateDatastore(dbPath, logger);

            var memstore = new ClientUnitPayRateMemoryStore();
            var webQuery = new ClientUnitPayRateWebQuery(apiClient);
            localQuery = new ClientUnitPayRateLocalQuery(datastore, memstore);
            var syncSlave = new ClientUnitPayRateSyncSlave(datastore, memstore, apiClient, webQuery, logger, maxTimeOffline, refreshPeriod, thingTitle);

            return (localQuery, syncSlave);
        }
    }
}
