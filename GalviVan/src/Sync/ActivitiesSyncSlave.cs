/*
 * Binds the basic sync slave to TimesheetActivityDto records keyed by int, taking the concrete
 * activities datastore and memory store and forwarding every constructor argument to the base
 * unchanged.
 */
using System;
using GalviVan.DataStore;
using Yummy.Logging;
using Yummy.Sync;
using Yummy.Work;

namespace GalviVan.Sync;

public class ActivitiesSyncSlave : BasicSyncSlave<TimesheetActivityDto, int>
{
    public ActivitiesSyncSlave(
        ActivitiesDatastore store,
        ActivitiesMemoryStore memstore,
        YummyWebApiClient apiClient,
        IBasicSyncQuery<TimesheetActivityDto> webQuery,
        ILoggerFacade logger,
        TimeSpan maxTimeOffline,
        TimeSpan refreshPeriod,
        string title) :
        base(store, memstore, apiClient, webQuery, logger, maxTimeOffline, refreshPeriod, title)
    {
    }
}
