/*
 * Builds the local read side and the background syncer for field rows, keyed by field year and
 * field number. The constructor only stores settings. Each Create call opens a new datastore on
 * dbPath and a new empty memory store, then hands those same two objects to both the local query
 * and the sync slave. Rows the syncer pulls through FieldWebQuery are therefore readable through
 * the query.
 */
using System;
using Yummy.Agronomy;
using GalviVan.DataStore;
using GalviVan.Sync;
using Yummy.Logging;
using Yummy.Sync;

namespace GalviVan.Agronomy
{
    public class FieldRowDataFactory : ISimpleDataFactory<FieldRow, (int FieldYear, int FieldNumber)>
    {
        private string dbPath;
        private YummyWebApiClient apiClient;
        private ILoggerFacade logger;
        private TimeSpan maxTimeOffline;
        private TimeSpan refreshPeriod;
        private readonly string thingTitle;
        private int orgStartMonth;

        /// <summary>
        /// Overwritten by every Create call, and the tuple Create returns holds the same instance.
        /// </summary>
        private FieldRowLocalQuery localQuery;
        public FieldRowDataFactory(string dbPath, YummyWebApiClient apiClient, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, int orgStartMonth, string thingTitle = "Field rows")
        {
            this.dbPath = dbPath;
            this.apiClient = apiClient;
            this.logger = logger;
            this.maxTimeOffline = maxTimeOffline;
            this.refreshPeriod = refreshPeriod;
            this.orgStartMonth = orgStartMonth;
            this.thingTitle = thingTitle;
        }

        public (SimpleLocalQuery<FieldRow, (int FieldYear, int FieldNumber)> localQuery, ISyncSlave syncer) Create()
        {
            DataStore.FieldRowDatastore fieldRowDataStore = new DataStore.FieldRowDatastore(this.dbPath,this.logger);
            FieldRowMemoryStore fieldRowMemstore = new FieldRowMemoryStore();
            FieldWebQuery fieldRowsweb = new FieldWebQuery(apiClient, this.orgStartMonth);
            this.localQuery = new FieldRowLocalQuery(fieldRowDataStore, fieldRowMemstore);
            // Gets the same datastore and memory store objects as the local query, which is what
            // links syncing to reads. Its title defaults to "Field rows".
            FieldRowSyncSlave fieldRowSyncer = new (fieldRowDataStore, fieldRowMemstore, this.apiClient, fieldRowsweb, this.logger, this.maxTimeOffline, this.refreshPeriod, title: this.thingTitle);

            return (localQuery, fieldRowSyncer);
        }
    }
}
