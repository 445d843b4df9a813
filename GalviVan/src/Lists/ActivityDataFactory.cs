/*
 * Assembles the activity list's parts: one on-disk datastore at dbPath and one in-memory store,
 * shared by a local query that reads them and by a sync slave that also gets a web query over the
 * API client plus the offline and refresh limits. Create returns the query and the slave as a pair
 * and keeps the query in a field. RegisterEvents needs that field, so it must run after Create.
 */
using System;
using GalviVan.Agronomy;
using GalviVan.DataStore;
using GalviVan.Sync;
using Yummy.Logging;
using Yummy.Sync;
using Yummy.Types;
using Yummy.Work;

namespace GalviVan.Lists
{
    public class ActivityDataFactory
    {
        private readonly string dbPath;
        private readonly YummyWebApiClient apiClient;
        private readonly ILoggerFacade logger;
        private readonly TimeSpan maxTimeOffline;
        private readonly TimeSpan refreshPeriod;
        private readonly string thingTitle;
        /// <summary>
        /// Null until Create runs and replaced on every call, so RegisterEvents subscribes only the
        /// query from the latest Create.
        /// </summary>
        private TimesheetActivityLocalQuery localQuery;

        public ActivityDataFactory(string dbPath, YummyWebApiClient apiClient, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, string thingTitle = "Activities")
        {
            this.dbPath = dbPath;
            this.apiClient = apiClient;
            this.logger = logger;
            this.maxTimeOffline = maxTimeOffline;
            this.refreshPeriod = refreshPeriod;
            this.thingTitle = thingTitle;
        }

        public (TimesheetActivityLocalQuery, ISyncSlave) Create()
        {
            var datastore = new ActivitiesDatastore(dbPath, logger);
            var memstore = new ActivitiesMemoryStore();
            var webQuery = new TimesheetActivityWebQuery(apiClient);
            localQuery = new TimesheetActivityLocalQuery(datastore, memstore);
            // Gets the very datastore and memstore instances handed to the local query, so the
            // query and the sync slave work on the same stores.
            var syncSlave = new ActivitiesSyncSlave(datastore, memstore, apiClient, webQuery, logger, maxTimeOffline, refreshPeriod, thingTitle);
            return (localQuery, syncSlave);
        }

        public void RegisterEvents(IMessageStream messageStream)
        {
            // Subscribes the kept query to activity edited, deleted and added events; calling this
            // before Create passes a null query.
            messageStream.Subscribe<ActivityEditedEvent>(localQuery);
            messageStream.Subscribe<ActivityDeletedEvent>(localQuery);
            messageStream.Subscribe<ActivityAddedEvent>(localQuery);
        }
    }
}
