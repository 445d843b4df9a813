/*
 * Binds the generic trackable sync slave to EmployeeSummary keyed by int. The constructor passes
 * every argument unchanged to the base, which supplies all behaviour.
 */
using Yummy;
using GalviVan.DataStore;
using GalviVan.Sync;
using Yummy.Employees;
using Yummy.Logging;
using Yummy.Sync;

namespace GalviVan.Employees;

public class EmployeeSyncSlave : TrackableSyncSlave<EmployeeSummary,int>
{
    public EmployeeSyncSlave(IChangeTrackingMergeableDatastore<EmployeeSummary> store, IChangeTrackingMergeableMemoryStore<EmployeeSummary, int> memstore, YummyWebApiClient webApiClient, IChangeTrackingQuery<EmployeeSummary> query, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, string title) : base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, title)
    {
    }
}
