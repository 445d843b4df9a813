/*
 * Builds the pack-tray data stack: a datastore opened on dbPath with keepWindow, a memory store
 * with keepInMemoryWindow and a web query over the API client. These are joined into a local query
 * and a sync slave that share those same three objects. RegisterEvents subscribes the local query
 * that Create stored to pack-tray scan events, so Create must have run first, or the field is
 * still null. Calling Create again builds new stores and overwrites the stored query.
 */
using GalviVan.DataStore;
using GalviVan.Sync;
using Yummy.Logging;
using Yummy.Packing;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Packing
{
    public class PackedTrayDataFactory
    {
        public PackedTrayDataFactory(string dbPath
                                     , YummyWebApiClient apiClient
                                     , ILoggerFacade logger
                                     , TimeSpan maxTimeOffline
                                     , TimeSpan refreshPeriod
                                     , TimeSpan keepWindow
                                     , TimeSpan keepInMemoryWindow
                                     , string thingTitle = "Pack Trays")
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

        public (PackedTrayLocalQuery, ISyncSlave) Create()
        {
            var localstore = new PackedTrayDatastore(dbPath, logger, keepWindow);
            var memstore = new PackedTrayMemStore(keepInMemoryWindow);
            var webQuery = new PackedTrayWebQuery(apiClient);

            localQuery = new PackedTrayLocalQuery(localstore, webQuery, memstore);

            // The sync slave also gets maxTimeOffline, refreshPeriod, keepWindow and the title;
            // the local query gets none of these.
            var syncSlave = new PackedTraySyncSlave(localstore, memstore, apiClient, webQuery, logger, maxTimeOffline, refreshPeriod, keepWindow, thingTitle);

            return (localQuery, syncSlave);
        }

        public void RegisterEvents(IMessageStream messageStream)
        {
            messageStream.Subscribe<PackTraysScannedEvent>(localQuery);
        }

        private YummyWebApiClient apiClient;
        private ILoggerFacade logger;
        private string dbPath;
        private TimeSpan maxTimeOffline;
        private TimeSpan refreshPeriod;
        private TimeSpan keepWindow;
        private TimeSpan keepInMemoryWindow;
        private string thingTitle;
        private PackedTrayLocalQuery? localQuery;
    }
}
