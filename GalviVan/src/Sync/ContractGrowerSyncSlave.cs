/*
 * Specialises the basic sync slave for ContractGrower records keyed by int; the constructor adds
 * no logic and passes store, memory store, client, query, logger, both time spans and title to the
 * base.
 */
using System;
using GalviVan.DataStore;
using Yummy.List;
using Yummy.Logging;
using Yummy.Sync;

namespace GalviVan.Sync;

public class ContractGrowerSyncSlave : BasicSyncSlave<ContractGrower, int>
{
    public ContractGrowerSyncSlave(IBasicDatastore<ContractGrower> store, 
        IMemoryStore<ContractGrower, int> memstore, 
        YummyWebApiClient webApiClient, 
        IBasicSyncQuery<ContractGrower> query, 
        ILoggerFacade logger, 
        TimeSpan maxTimeOffline, 
        TimeSpan refreshPeriod, 
        string title) : 
        base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, title)
    {
    }
}
