/*
 * Builds the tray definition data stack from the stored path, client and timings: a datastore and
 * memory store shared by a local query and a sync slave, with a PickingWebQuery as the sync
 * slave's web source. Each call to Create builds a fresh set of objects and keeps none of them.
 */
using System;
using GalviVan.DataStore;
using GalviVan.Picking;
using GalviVan.Sync;
using Yummy.Logging;
using Yummy.Sync;

namespace GalviVan.Lists
{
    public class TrayDefinitionDataFactory
    {
        private string dbPath;
        private YummyWebApiClient apiClient;
        private readonly ILoggerFacade logger;
        private TimeSpan maxTimeOffline;
        private TimeSpan refreshPeriod;
        private readonly string thingTitle;

        public TrayDefinitionDataFactory(string dbPath, YummyWebApiClient apiClient, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, string thingTitle = "Tray definition")
        {
            this.dbPath = dbPath;
            this.apiClient = apiClient;
            this.logger = logger;
            this.maxTimeOffline = maxTimeOffline;
            this.refreshPeriod = refreshPeriod;
            this.thingTitle = thingTitle;
        }

        public (TrayDefinitionLocalQuery LocalQ, ISyncSlave SyncS) Create()
        {
            var tds = new TrayDefinitionDatastore(dbPath, logger);
            var tdm = new TrayDefinitionMemoryStore();
            // The web source is PickingWebQuery, and only the sync slave receives it; the local
            // query is given the two local stores alone.
            var tdw = new PickingWebQuery(apiClient);
            var tdl = new TrayDefinitionLocalQuery(tds, tdm);
            var tdy = new TrayDefinitionSyncSlave(tds, tdm, apiClient, tdw, logger, maxTimeOffline, refreshPeriod, thingTitle);

            return (tdl, tdy);
        }
    }
}
