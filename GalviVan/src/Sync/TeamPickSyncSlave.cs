/*
 * Sequence syncer for team picks keyed by Guid. It only wires up the base class, passing it
 * lambdas that select each pick's TeamPickId value and PickedAt, along with an optional keep
 * window and a title.
 */
using System;
using Yummy.Logging;
using GalviVan.DataStore;
using Yummy.Picking;
using Yummy.Sync;

namespace GalviVan.Sync;

public class TeamPickSyncSlave : SequenceSyncSlave<TeamPick, Guid>
{
    public TeamPickSyncSlave(ISeriousDatastore<TeamPick> store, ISeriousMemoryStore<TeamPick, Guid> memstore, YummyWebApiClient webApiClient, ISequenceQuery<TeamPick> query, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, TimeSpan? keepWindow, string title) : base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, keepWindow, a => a.TeamPickId.Value, a => a.PickedAt, title)
    {
    }
}
