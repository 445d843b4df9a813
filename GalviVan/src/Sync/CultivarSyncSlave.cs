/*
 * Specialises the basic sync slave for Cultivar records keyed by Guid; the constructor adds no
 * logic and passes its eight arguments, store through title, straight to the base in order.
 */
using System;
using GalviVan.DataStore;
using Yummy.List;
using Yummy.Logging;
using Yummy.Sync;

namespace GalviVan.Sync;

public class CultivarSyncSlave : BasicSyncSlave<Cultivar, Guid>
{
    public CultivarSyncSlave(IBasicDatastore<Cultivar> store, 
        IMemoryStore<Cultivar, Guid> memstore, 
        YummyWebApiClient apiClient, 
        IBasicSyncQuery<Cultivar> webQuery, 
        ILoggerFacade logger, 
        TimeSpan maxTimeOffline, 
        TimeSpan refreshPeriod, 
        string title) :
        base(store, memstore, apiClient, webQuery, logger, maxTimeOffline, refreshPeriod, title)
    {
    }
}
