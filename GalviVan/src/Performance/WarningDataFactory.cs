/*
 * Builds the warning components from a fixed configuration and wires them together. Create makes a
 * disk store and an in-memory store and hands the same two instances to both the local query and
 * the sync slave, so each sees what the other writes. RegisterEvents then subscribes that local
 * query to warning and pick messages, so it must run after Create, which is where the query is
 * assigned.
 */
using GalviVan.DataStore;
using System;
using GalviVan.Sync;
using Yummy.Logging;
using GalviVan.Performance;
using Yummy.Sync;
using Yummy.Types;
using Yummy.Performance;
using Yummy.Picking;

namespace GalviVan.Performance
{
    public class WarningDataFactory
    {
        private readonly string dbPath;
        private readonly YummyWebApiClient apiClient;
        private readonly ILoggerFacade logger;
        /// <summary>
        /// Each window is passed on unchanged: timeOffline and refreshPeriod go only to the slave,
        /// keepWindow to both the datastore and the slave, and keepInMemoryWindow to the memory
        /// store.
        /// </summary>
        private readonly TimeSpan timeOffline, refreshPeriod, keepWindow,keepInMemoryWindow;
        private readonly string thingTitle;

        /// <summary>
        /// Replaced on every Create call, so RegisterEvents subscribes only the most recently
        /// created query.
        /// </summary>
        private WarningLocalQuery localQuery;

        public WarningDataFactory(string dbPath, YummyWebApiClient apiClient, ILoggerFacade logger, TimeSpan timeOffline, TimeSpan refreshPeriod, TimeSpan keepWindow,TimeSpan keepInMemoryWindow, string thingTitle = "Warning")
        {
            this.dbPath = dbPath;
            this.apiClient = apiClient;
            this.logger = logger;
            this.timeOffline = timeOffline;
            this.refreshPeriod = refreshPeriod;
            this.keepWindow = keepWindow;
            this.keepInMemoryWindow = keepInMemoryWindow;
            this.thingTitle = thingTitle;
        }

        public (WarningLocalQuery, ISyncSlave) Create()
        {
            var store = new WarningDatastore(dbPath, logger, keepWindow);
            // The first predicate is true only for warnings with no AcceptedAt, and the second is
            // true for every warning.
            var memstore = new WarningMemoryStore<bool>(a => !a.AcceptedAt.HasValue, a => true, keepInMemoryWindow);
            var webquery = new WarningWebQuery(apiClient);
            localQuery = new WarningLocalQuery(store, memstore);
            // thingTitle defaults to "Warning" in the constructor and is used only here.
            var slave = new WarningSyncSlave(store, memstore, apiClient, webquery, logger, timeOffline, refreshPeriod, keepWindow, thingTitle);
            return (localQuery, slave);
        }

        /// <summary>
        /// This registers our Consumers with the supplied Message stream. 
        /// Use this to make sure our Query gets updated when new Warnings messages are received (other than through a web-sync).
        /// </summary>
        public void RegisterEvents(IMessageStream messageStream) 
        {
            // Subscribes the same object once per event type, one for each consumer interface the
            // query implements.
            messageStream.Subscribe<WarningsIssuedEvent>(localQuery);
            messageStream.Subscribe<WarningsAcceptedEvent>(localQuery);
            messageStream.Subscribe<PickRecordAddedEvent>(localQuery);
        }
    }
}
