/*
 * Implements ISimpleDataFactory for vehicles keyed by Guid by building a datastore, a memory
 * store, a web query, and a local query and sync slave that share the two stores. Each call to
 * Create builds new objects, and the local query is returned typed as its SimpleLocalQuery base.
 */
using System;
using System.Net.Http;
using GalviVan.DataStore;
using GalviVan.Equipment;
using GalviVan.Sync;
using Yummy.Equipment;
using Yummy.Logging;
using Yummy.Sync;

namespace GalviVan.Lists
{
    public class VehicleDataFactory : ISimpleDataFactory<Vehicle, Guid>
    {
        private string dbPath;
        private YummyWebApiClient apiClient;
        private ILoggerFacade logger;
        private TimeSpan maxTimeOffline;
        private TimeSpan refreshPeriod;
        private string thingTitle;

        public VehicleDataFactory(string dbPath, YummyWebApiClient apiClient, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, string thingTitle = "Vehicle")
        {
            this.dbPath = dbPath;
            this.apiClient = apiClient;
            this.logger = logger;
            this.maxTimeOffline = maxTimeOffline;
            this.refreshPeriod = refreshPeriod;
            this.thingTitle = thingTitle;
        }

        public (SimpleLocalQuery<Vehicle, Guid> localQuery, ISyncSlave syncer) Create()
        {
            var vts = new VehiclesDataStore(dbPath, logger);
            var vtm = new VehiclesMemoryStore();
            var vtw = new VehiclesWebQuery(apiClient);

            var vtl = new VehiclesLocalQuery(vts, vtm);
            // The sync slave is the only object given the web query and API client, along with the
            // offline and refresh timings and thingTitle, which defaults to "Vehicle".
            var vty = new VehiclesSyncSlave(vts, vtm, apiClient, vtw, logger, maxTimeOffline, refreshPeriod, thingTitle);

            return (vtl, vty);
        }
    }
}
