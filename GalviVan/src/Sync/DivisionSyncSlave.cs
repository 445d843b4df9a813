/*
 * Specialises the basic sync slave for Division records keyed by string; the constructor adds no
 * logic and passes its eight arguments, store through title, straight to the base in order.
 */
using System;
using GalviVan.DataStore;
using Yummy.List;
using Yummy.Logging;
using Yummy.Sync;

namespace GalviVan.Sync;

public class DivisionSyncSlave : BasicSyncSlave<Division, string>
{
    public DivisionSyncSlave(IBasicDatastore<Division> store, 
        IMemoryStore<Division, string> memstore, 
        YummyWebApiClient webApiClient, 
        IBasicSyncQuery<Division> query, 
        ILoggerFacade logger, 
        TimeSpan maxTimeOffline, 
        TimeSpan refreshPeriod, 
        string title) : 
        base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, title)
    {
    }
}
