/*
 * Builds the employee query and sync components over one shared local data store and memory store,
 * and then wires them to the message stream. Create makes the data store, memory store, web
 * queries, Azure image client, local query and sync slave; the local query and the slave share the
 * same two stores. RegisterEvents subscribes the local query to employee change messages and the
 * image client to upload messages.
 */
namespace GalviVan.Employees
{
    using System;
    using GalviVan.DataStore;
    using Yummy.Employees;
    using Yummy.Logging;
    using Yummy.Sync;
    using Yummy.Types;

    public class EmployeeDataFactory 
    {
        string dbPath;
        YummyWebApiClient apiClient;
        ILoggerFacade logger;
        TimeSpan maxTimeOffline;
        TimeSpan refreshPeriod;
        string thingTitle;
        Yummy.App.IAppConfig localUserConfig;
        private readonly string employeeAzureConnectionString;
        private string orgCode;
        private Azure.EmployeeAzureClient azureClient;
        private EmployeeLocalQuery localQuery;

        public EmployeeDataFactory(string dbPath,
            YummyWebApiClient apiClient,
            ILoggerFacade logger,
            TimeSpan maxTimeOffline,
            TimeSpan refreshPeriod,
            string orgCode,
            Yummy.App.IAppConfig localUserConfig,
            string employeeAzureConnectionString,
            string thingTitle = "Employees")
        {
            this.dbPath = dbPath;
            this.apiClient = apiClient;
            this.logger = logger;
            this.maxTimeOffline = maxTimeOffline;
            this.refreshPeriod = refreshPeriod;
            this.thingTitle = thingTitle;
            this.localUserConfig = localUserConfig;
            this.employeeAzureConnectionString = employeeAzureConnectionString;
            this.orgCode = orgCode;
        }
        public (EmployeeLocalQuery, ISyncSlave) Create()
        {
            var ds = new EmployeeDataStore(dbPath, logger);
            var ms = new EmployeeMemoryStore();
            var sumWebQuery = new EmployeeSummaryWebQuery(apiClient);
            var webQ = new EmployeeWebQuery(apiClient);
            // The organisation code is lower-cased before it goes to the image client; a null code
            // throws here.
            azureClient = new(orgCode.ToLower(),
                employeeAzureConnectionString,
                logger, localUserConfig);
            // The same ds and ms go to both the local query and the sync slave, so data the slave
            // syncs is what the local query reads.
            localQuery = new (ds, ms, webQ, azureClient);
            var slave = new EmployeeSyncSlave(ds, ms, apiClient, sumWebQuery, logger, maxTimeOffline, refreshPeriod, thingTitle);
            return (localQuery, slave);
        }
        /// <summary>
        /// Create must run first, because localQuery and azureClient are assigned only there. After
        /// several Create calls, the instances from the most recent call are subscribed.
        /// </summary>
        public void RegisterEvents(IMessageStream messageStream)
        {
            messageStream.Subscribe<DeactivateEmployeeCommand>(localQuery);
            messageStream.Subscribe<EmployeeActivatedEvent>(localQuery);
            messageStream.Subscribe<ExpressEmployeeCreatedOperation>(localQuery);
            messageStream.Subscribe<NotifyContractorChangedOperation>(localQuery);
            messageStream.Subscribe<NotifySummaryChangedOperation>(localQuery);
            messageStream.Subscribe<UploadEmployeePhotoOperation>(azureClient);
        }
    }
}
