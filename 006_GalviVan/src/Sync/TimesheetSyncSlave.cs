using System;
using GalviVan.DataStore;
using Telvovo.Logging;
using Telvovo.Sync;
using Telvovo.Work;

namespace GalviVan.Sync;

/// <summary>
/// Syncs raw timesheet records keyed by Guid using the base sequence syncer unchanged.
/// </summary>
public class TimesheetSyncSlave : SequenceSyncSlave<RawTimesheetRecord, Guid>
{
}
