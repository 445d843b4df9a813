using System;
using Telvovo.Logging;
using GalviVan.DataStore;
using Telvovo.Picking;
using Telvovo.Sync;

namespace GalviVan.Sync;

/// <summary>
/// Syncs team picks keyed by Guid using the base sequence syncer unchanged.
/// </summary>
public class TeamPickSyncSlave : SequenceSyncSlave<TeamPick, Guid>
{
}
