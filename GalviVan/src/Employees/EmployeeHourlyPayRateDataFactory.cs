/*
 * Creates a fresh hourly pay rate stack on each Create call: a data store, a memory store, a web
 * query, a local query over the two stores, and a sync slave.
 */
namespace GalviVan.Employees
{
    using System;
    using GalviVan.DataStore;
    using GalviVan.Sync;
    using Yummy.Employees;
    using Yummy.Logging;
    using Yummy.Sync;
    using Yummy.Types;

    public class EmployeeHourlyPayRateDataFactory : ISimpleDataFactory<EmployeeHourlyPayRate, int>
    {
        readonly string dbPath;
        readonly YummyWebApiClient apiClient;
        readonly ILoggerFacade logger;
        readonly TimeSpan maxTimeOffline;
        readonly TimeSpan refreshPeriod;
        readonly string thingTitle;

        public EmployeeHourlyPayRateDataFactory(string dbPath,
            YummyWebApiClient apiClient,
            ILoggerFacade logger,
            TimeSpan maxTimeOffline,
            TimeSpan refreshPeriod,
            string thingTitle = "Hourly pay rate")
        {
            this.dbPath = dbPath;
            this.apiClient = apiClient;
            this.logger = logger;
            this.maxTimeOffline = maxTimeOffline;
            this.refreshPeriod = refreshPeriod;
            this.thingTitle = thingTitle;
        }
        public (SimpleLocalQuery<EmployeeHourlyPayRate, int>, ISyncSlave) Create()
        {
            var ds = new EmployeeHourlyPayRateDatastore(dbPath, logger);
            var ms = new EmployeeHourlyPayRateMemoryStore();
            var webQ = new EmployeeHourlyPayRateWebQuery(apiClient);
            var localQuery = new EmployeeHourlyPayRateLocalQuery(ds, ms);
            // Only the slave gets the web query, so the local query reads just the local stores
            // that the slave fills from the web.
            var slave = new EmployeeHourlyPayRateSyncSlave(ds, ms, apiClient,
                webQ, logger, maxTimeOffline, refreshPeriod, thingTitle);
            return (localQuery, slave);
        }
    }
}
