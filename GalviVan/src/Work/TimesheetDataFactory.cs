/*
 * Holds the settings for the timesheet data path and builds the working set from them. Create
 * makes a local datastore, a memory store and a web query, then hands the same datastore and
 * memory store to both the local query and the sync slave. RegisterEvents subscribes the local
 * query from the latest Create call to clock events, so Create must run first.
 */
using GalviVan.DataStore;
using GalviVan.Sync;
using Yummy.Logging;
using Yummy.Sync;
using Yummy.Types;
using Yummy.Work;

namespace GalviVan.Work
{
    public class TimesheetDataFactory
    {
        private string dbPath;
        private YummyWebApiClient apiClient;
        private ILoggerFacade logger;
        private TimeSpan maxTimeOffline, refreshPeriod;
        private TimeSpan keepWindow;
        private TimeSpan keepInMemoryWindow;
        private string thingTitle;
        private WorkLocalQuery localQuery;

        public TimesheetDataFactory(string dbPath, YummyWebApiClient apiClient, ILoggerFacade logger, TimeSpan maxTimeOffline,
            TimeSpan refreshPeriod, TimeSpan keepWindow, TimeSpan keepInMemoryWindow, string thingTitle = "Timesheets")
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



        public (WorkLocalQuery, ISyncSlave) Create()
        {
            // keepWindow goes to both the datastore and the slave, while the memory store gets its
            // own keepInMemoryWindow.
            var db = new TimesheetDatastore(dbPath, logger, keepWindow);
            var mem = new TimesheetMemoryStore(keepInMemoryWindow);
            var webQuery = new WorkWebQuery(apiClient);
            localQuery = new WorkLocalQuery(db, mem);
            var slave = new TimesheetSyncSlave(db, mem, apiClient, webQuery, logger, maxTimeOffline, refreshPeriod, keepWindow, thingTitle);
            return (localQuery, slave);
        }

        public void RegisterEvents(IMessageStream mediator)
        {
            mediator.Subscribe<TimesheetClockedEvent>(localQuery);
        }

    }
}
