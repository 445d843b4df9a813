using System;
using Telvovo.Logging;
using GalviVan.DataStore;
using Telvovo.Sync;
using Telvovo.Packing;

namespace GalviVan.Sync
{
    /// <summary>
    /// Syncs batch numbers keyed by Guid using the base sequence syncer unchanged.
    /// </summary>
    public class BatchNumberSyncSlave : SequenceSyncSlave<BatchNumber, Guid>
    {
    }
}
