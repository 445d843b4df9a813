/*
 * Builds the TagNumber data pieces from settings fixed at construction. Create makes a datastore
 * at dbPath and an in-memory store, wraps both in a local query, and gives the same two instances,
 * a web query and the offline and refresh timings to a sync slave. Each Create call builds fresh
 * instances and replaces the localQuery field.
 */
using System;
using GalviVan.DataStore;
using GalviVan.Sync;
using Yummy.Logging;
using Yummy.Sync;
using Yummy.Types;
using Yummy.Work;

namespace GalviVan.Work
{
    /// <summary>
    /// Construction and synchronisation of TagNumber data
    /// </summary>
    public class TagNumberDataFactory : ISimpleDataFactory<TagNumber,int>
    {
        /// <summary>
        /// These settings are kept from the constructor only to be handed to the objects Create
        /// builds.
        /// </summary>
        private readonly string dbPath;
        private readonly YummyWebApiClient apiClient;
        private readonly ILoggerFacade logger;
        private readonly TimeSpan maxTimeOffline;
        private readonly TimeSpan refreshPeriod;
        private SimpleLocalQuery<TagNumber,int> localQuery;
        public TagNumberDataFactory(string dbPath, YummyWebApiClient apiClient, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod)
        {
            this.dbPath = dbPath;
            this.apiClient = apiClient;
            this.logger = logger;
            this.maxTimeOffline = maxTimeOffline;
            this.refreshPeriod = refreshPeriod;
        }

        public  (SimpleLocalQuery<TagNumber,int> localQuery, ISyncSlave syncer) Create()
        {
            var store= new TagNumberDatastore(dbPath, logger);
            var memStore = new TagNumberMemoryStore();
            localQuery = new TagNumberLocalQuery(store, memStore);
            var webQuery = new TagNumberWebQuery(apiClient);
            var sync = new TagNumberSyncSlave(store, memStore,  apiClient , webQuery, logger,  maxTimeOffline, refreshPeriod);
            return (localQuery, sync);
        }

        /// <summary>
        /// Subscribes to nothing on the mediator.
        /// </summary>
        public void RegisterEvents(IMessageStream mediator)
        {
           
        }
    }
}
