/*
 * Builds the punnet-issue data stack: a disk datastore, an in-memory store and a web query, wired
 * into one local query and one sync slave. The query and the sync slave share the same datastore
 * and memstore instances, so they read and write the same data. Create must run before
 * RegisterEvents, because RegisterEvents subscribes the local query that Create keeps in a field;
 * until Create runs, that field is null.
 */
using System;
using GalviVan.DataStore;
using GalviVan.Packing.PunnetIssue;
using GalviVan.Sync;
using Yummy.Logging;
using Yummy.Packing.PunnetIssue;
using Yummy.Sync;
using Yummy.Types;

namespace GalviVan.Packing
{
    public class PackingPunnetDataFactory
    {
        private string dbPath;
        private YummyWebApiClient apiClient;
        private readonly ILoggerFacade logger;
        private readonly TimeSpan maxTimeOffline;
        private readonly TimeSpan refreshPeriod;
        private readonly TimeSpan keepWindow;
        private readonly TimeSpan keepInMemoryWindow;
        private readonly string thingTitle;
        /// <summary>
        /// Set only by Create, and replaced on each call, so RegisterEvents subscribes whichever
        /// query the most recent Create built.
        /// </summary>
        private PunnetIssueLocalQuery localQuery;

        public PackingPunnetDataFactory(string dbPath, YummyWebApiClient apiClient, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, TimeSpan keepWindow, TimeSpan keepInMemoryWindow, string thingTitle = "Packing Punnets")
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

        public (PunnetIssueLocalQuery localQuery, ISyncSlave syncSlave) Create()
        {
            var datastore = new PackingPunnetDatastore(dbPath, logger, keepWindow);
            var memstore = new PackingPunnetMemStore(keepInMemoryWindow);
            var webquery = new PunnetIssueWebQuery(apiClient);
            localQuery = new PunnetIssueLocalQuery(datastore, webquery, memstore);
            // The sync slave gets the same datastore and memstore as the local query, so rows it
            // syncs and rows the query writes from events end up in the same stores.
            var syncSlave = new PackingPunnetSyncSlave(datastore, memstore, apiClient, webquery, logger, maxTimeOffline, refreshPeriod, keepWindow, thingTitle);

            return (localQuery, syncSlave);
        }

        public void RegisterEvents(IMessageStream messageStream)
        {            
            // Each event type here matches one ConsumeAsync overload on the local query, which
            // applies the change to both stores.
            messageStream.Subscribe<PunnetsIssuedEvent>(localQuery);
            messageStream.Subscribe<PunnetBalanceOpenedEvent>(localQuery);
            messageStream.Subscribe<PunnetBalanceClosedEvent>(localQuery);
            messageStream.Subscribe<PunnetPackerDeletedEvent>(localQuery);
            messageStream.Subscribe<BalancesRolledOverEvent>(localQuery);
            messageStream.Subscribe<PissuePunnetErasedEvent>(localQuery);
        }
    }

}
