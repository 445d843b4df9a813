/*
 * Builds the warning type data stack: a datastore at dbPath, a memory store and a web query, plus
 * a local query and a sync slave that share the datastore and memory store. Create builds new
 * instances on every call and returns the local query and the sync slave as a named tuple.
 */
using System;
using GalviVan.DataStore;
using GalviVan.Performance;
using GalviVan.Sync;
using Yummy.Logging;
using Yummy.Sync;

namespace GalviVan.Lists
{
    public class WarningTypeDataFactory
    {
        private string dbPath;
        private YummyWebApiClient apiClient;
        private readonly ILoggerFacade logger;
        private TimeSpan maxTimeOffline;
        private TimeSpan refreshPeriod;
        private string thingTitle;
        public WarningTypeDataFactory(string dbPath, YummyWebApiClient apiClient, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, string thingTitle = "Warning type")
        {
            this.dbPath = dbPath;
            this.apiClient = apiClient;
            this.logger = logger;
            this.maxTimeOffline = maxTimeOffline;
            this.refreshPeriod = refreshPeriod;
            this.thingTitle = thingTitle;
        }

        public (WarningTypeLocalQuery LocalQ, ISyncSlave SyncS) Create()
        {
            var wts = new WarningTypesDatastore(dbPath, logger);
            var wtm = new WarningTypeMemoryStore();
            var wtw = new WarningTypeWebQuery(apiClient);
            var wtl = new WarningTypeLocalQuery(wts, wtm);
            // Only the sync slave receives the API client, the web query and the timing settings;
            // the local query is built from the two stores alone.
            var wty = new WarningTypeSyncSlave(wts, wtm, apiClient, wtw, logger, maxTimeOffline, refreshPeriod, thingTitle);

            return (wtl, wty);
        }
    }
}
