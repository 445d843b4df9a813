/*
 * Ties packed trays into the shared sequence syncer; the constructor only forwards its stores, web
 * query, logger, timing settings and title to the base, adding two selectors of its own.
 */
using System;
using Yummy.Logging;
using GalviVan.DataStore;
using Yummy.Packing;
using Yummy.Sync;

namespace GalviVan.Sync
{
    /// <summary>
    /// Syncs packed trays keyed by Guid using the base sequence syncer unchanged.
    /// </summary>
    public class PackedTraySyncSlave : SequenceSyncSlave<PackedTray, Guid>
    {
        /// <summary>
        /// SequenceId.Value, not an Id property, supplies the Guid key matching the PK type, and
        /// PackedAt is passed as each tray's time value.
        /// </summary>
        public PackedTraySyncSlave(ISeriousDatastore<PackedTray> store, ISeriousMemoryStore<PackedTray, Guid> memstore, YummyWebApiClient webApiClient, ISequenceQuery<PackedTray> query, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, TimeSpan? keepWindow, string title) : base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, keepWindow, a => a.SequenceId.Value, a => a.PackedAt, title)
        {
        }
    }
}
