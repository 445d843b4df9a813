/*
 * Ties batch numbers into the shared sequence syncer; the constructor only forwards its stores,
 * web query, logger, timing settings and title to the base, adding two selectors of its own.
 */
using System;
using Yummy.Logging;
using GalviVan.DataStore;
using Yummy.Sync;
using Yummy.Packing;

namespace GalviVan.Sync
{
    /// <summary>
    /// Syncs batch numbers keyed by Guid using the base sequence syncer unchanged.
    /// </summary>
    public class BatchNumberSyncSlave : SequenceSyncSlave<BatchNumber, Guid>
    {
        /// <summary>
        /// Id.Value supplies the Guid key matching the PK type, and StartTime is passed as each
        /// batch number's time value.
        /// </summary>
        public BatchNumberSyncSlave(ISeriousDatastore<BatchNumber> store, ISeriousMemoryStore<BatchNumber, Guid> memstore, YummyWebApiClient webApiClient, ISequenceQuery<BatchNumber> query, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, TimeSpan? keepWindow, string title) : base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, keepWindow, a => a.Id.Value, a => a.StartTime, title)
        {
        }
    }
}
