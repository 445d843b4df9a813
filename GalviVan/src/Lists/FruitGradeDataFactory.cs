using System;
using GalviVan.DataStore;
using GalviVan.Sync;
using Yummy.Logging;
using Yummy.Sync;

namespace GalviVan.Lists
{
    /// <summary>
    /// Creates the fruit grade list as a pair: a local query reading a datastore at dbPath and a
    /// memory store, and a sync slave holding those same two stores plus a web query, the API
    /// client and the offline and refresh limits. Nothing is stored by Create, and there is no
    /// event registration, so repeated calls give separate sets.
    /// </summary>
    public class FruitGradeDataFactory
    {
        private readonly string dbPath;
        private readonly YummyWebApiClient apiClient;
        private readonly ILoggerFacade logger;
        private readonly TimeSpan maxTimeOffline;
        private readonly TimeSpan refreshPeriod;
        private readonly string thingTitle;

        /// <summary>
        /// thingTitle defaults to "Grade" and goes only to the sync slave.
        /// </summary>
        public FruitGradeDataFactory(string dbPath, YummyWebApiClient apiClient, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, string thingTitle = "Grade")
        {
            this.dbPath = dbPath;
            this.apiClient = apiClient;
            this.logger = logger;
            this.maxTimeOffline = maxTimeOffline;
            this.refreshPeriod = refreshPeriod;
            this.thingTitle = thingTitle;
        }

        public (FruitGradeLocalQuery, ISyncSlave) Create()
        {
            var datastore = new FruitGradeDataStore(dbPath, logger);
            var memstore = new FruitGradeMemoryStore();
            var webQuery = new FruitGradeWebQuery(apiClient);
            var localQuery = new FruitGradeLocalQuery(datastore, memstore);
            var syncSlave = new FruitGradeSyncSlave(datastore, memstore, apiClient, webQuery, logger, maxTimeOffline, refreshPeriod, thingTitle);
            return (localQuery, syncSlave);
        }
    }
}
