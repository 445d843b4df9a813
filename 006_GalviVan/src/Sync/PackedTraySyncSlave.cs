using System;
using Telvovo.Logging;
using GalviVan.DataStore;
using Telvovo.Packing;
using Telvovo.Sync;

namespace GalviVan.Sync
{
    /// <summary>
    /// Syncs packed trays keyed by Guid using the base sequence syncer unchanged.
    /// </summary>
    public class PackedTraySyncSlave : SequenceSyncSlave<PackedTray, Guid>
    {
    }
}
