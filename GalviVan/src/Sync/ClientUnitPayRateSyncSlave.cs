/*
 * Specialises the basic sync slave for ClientUnitPayRate records whose memory-store key is a
 * five-part tuple of int, string, int, string and string; the constructor forwards all eight
 * arguments to the base unchanged.
 */
using System;
using GalviVan.DataStore;
using Yummy.Logging;
using Yummy.Performance;
using Yummy.Sync;

namespace GalviVan.Sync;

public class ClientUnitPayRateSyncSlave : BasicSyncSlave<ClientUnitPayRate, (int, string, int, string, string)>
{
    public ClientUnitPayRateSyncSlave(IBasicDatastore<ClientUnitPayRate> store,
        IMemoryStore<ClientUnitPayRate, (int, string, int, string, string)> memstore,
        YummyWebApiClient webApiClient,
        IBasicSyncQuery<ClientUnitPayRate> query,
        ILoggerFacade logger,
        TimeSpan maxTimeOffline,
        TimeSpan refreshPeriod,
        string title) :
        base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, title)
    {
    }
}
