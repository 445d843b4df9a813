/*
 * Builds the field list: a field summary datastore at dbPath and a memory store are shared by a
 * local query and a sync slave, and the slave's web query is built with orgStartMonth as well as
 * the API client. Create keeps the concrete query in a field, and RegisterEvents subscribes it to
 * field added, edited and deleted events. Calling RegisterEvents before Create therefore passes a
 * null query.
 */
using System;
using Yummy.Agronomy;
using GalviVan.Agronomy;
using GalviVan.DataStore;
using GalviVan.Sync;
using Yummy.Logging;
using Yummy.Sync;
using Yummy.Types;
using Yummy.Work;

namespace GalviVan.Lists
{
    public class FieldDataFactory
    {
        private readonly string dbPath;
        private readonly YummyWebApiClient apiClient;
        private readonly ILoggerFacade logger;
        private readonly TimeSpan maxTimeOffline;
        private readonly TimeSpan refreshPeriod;
        private readonly string thingTitle;
        /// <summary>
        /// Passed only to FieldWebQuery; not readonly, but nothing here changes it after the
        /// constructor.
        /// </summary>
        private int orgStartMonth;
        /// <summary>
        /// Replaced on each Create, so RegisterEvents always uses the query from the latest call.
        /// </summary>
        private FieldSummaryLocalQuery localQuery;

        public FieldDataFactory(string dbPath, YummyWebApiClient apiClient, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, int orgStartMonth, string thingTitle = "Fields")
        {
            this.dbPath = dbPath;
            this.apiClient = apiClient;
            this.logger = logger;
            this.maxTimeOffline = maxTimeOffline;
            this.refreshPeriod = refreshPeriod;
            this.orgStartMonth = orgStartMonth;
            this.thingTitle = thingTitle;
        }

        /// <summary>
        /// The FieldSummaryLocalQuery is handed out as SimpleLocalQuery&lt;FieldSummary, int&gt;,
        /// so callers see only that type.
        /// </summary>
        public (SimpleLocalQuery<FieldSummary, int>, ISyncSlave) Create()
        {
            var datastore = new FieldSummaryDatastore(dbPath, logger);
            var memstore = new FieldSummaryMemoryStore();
            // The only one of the shown web queries that takes an extra argument besides the API
            // client.
            var webQuery = new FieldWebQuery(apiClient, orgStartMonth);
            localQuery = new FieldSummaryLocalQuery(datastore, memstore);
            var syncSlave = new FieldSummarySyncSlave(datastore, memstore, apiClient, webQuery, logger, maxTimeOffline, refreshPeriod, thingTitle);
            return (localQuery, syncSlave);
        }

        public void RegisterEvents(IMessageStream messageStream)
        {
            messageStream.Subscribe<FieldAddedEvent>(localQuery);
            messageStream.Subscribe<FieldEditedEvent>(localQuery);
            messageStream.Subscribe<FieldDeletedEvent>(localQuery);
        }
    }
}
