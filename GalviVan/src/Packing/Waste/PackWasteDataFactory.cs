/*
 * Builds a packing-waste local query over a fresh datastore and memory store, returns it with a
 * sync slave that performs no syncing, and later subscribes that same query to weighed-waste
 * events. The localQuery field is the only state linking the two public methods, carrying the
 * query from Create into RegisterEvents. Stored settings not needed by these stores are kept but
 * not passed on.
 */
using System;
using GalviVan.DataStore;
using GalviVan.Sync;
using Yummy.Logging;
using Yummy.Packing.Waste;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Packing.Waste
{
    /// <summary>
    /// Builds the packing-waste local query; unlike punnets there is no web-backed sync, only an
    /// EmptySyncSlave.
    /// </summary>
    public class PackWasteDataFactory
    {
        private readonly string dbPath;
        private readonly YummyWebApiClient apiClient;
        private readonly ILoggerFacade logger;
        private readonly TimeSpan maxTimeOffline;
        private readonly TimeSpan refreshPeriod;
        /// <summary>
        /// Passed to the datastore in Create as its keep window.
        /// </summary>
        private readonly TimeSpan keepWindow;
        /// <summary>
        /// Passed to the memory store in Create as its keep window.
        /// </summary>
        private readonly TimeSpan keepInMemoryWindow;
        private readonly string thingTitle;
        /// <summary>
        /// Each Create call overwrites this, so a later RegisterEvents subscribes only the newest
        /// query.
        /// </summary>
        private PackWasteLocalQuery localQuery;
        public PackWasteDataFactory(string dbPath,
            YummyWebApiClient apiClient,
            ILoggerFacade logger,
            TimeSpan maxTimeOffline,
            TimeSpan refreshPeriod,
            TimeSpan keepWindow,
            TimeSpan keepInMemoryWindow,
            string thingTitle = "Packing waste")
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

        /// <summary>
        /// Each call builds new stores, so queries from separate calls share no records.
        /// </summary>
        public (SeriousLocalQuery<PackWaste, Guid>, ISyncSlave) Create()
        {
            var datastore = new PackWasteDatastore(dbPath, logger, keepWindow);
            var memstore = new PackWasteMemoryStore(keepInMemoryWindow);
            // RegisterEvents subscribes this stored query, so Create must be called first.
            localQuery = new PackWasteLocalQuery(datastore, memstore);

            // Waste records reach the stores only through PackWasteWeighedEvent handling, not
            // through syncing.
            var syncSlave = new EmptySyncSlave(); 
            
            return (localQuery, syncSlave);
        }

        /// <summary>
        /// Only PackWasteWeighedEvent is subscribed; before any Create call the subscribed query is
        /// null.
        /// </summary>
        public void RegisterEvents(IMessageStream mediator)
        {            
            mediator.Subscribe<PackWasteWeighedEvent>(localQuery);            
        }
    }
}
