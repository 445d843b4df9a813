/*
 * Sequence syncer for raw timesheet records keyed by Guid. It only wires up the base class,
 * passing it lambdas that select each record's SequenceId value and Timestamp, along with an
 * optional keep window and a title.
 */
using System;
using GalviVan.DataStore;
using Yummy.Logging;
using Yummy.Sync;
using Yummy.Work;

namespace GalviVan.Sync;

public class TimesheetSyncSlave : SequenceSyncSlave<RawTimesheetRecord, Guid>
{
    public TimesheetSyncSlave(ISeriousDatastore<RawTimesheetRecord> store, ISeriousMemoryStore<RawTimesheetRecord, Guid> memstore, YummyWebApiClient webApiClient, ISequenceQuery<RawTimesheetRecord> query, ILoggerFacade logger, TimeSpan maxTimeOffline, TimeSpan refreshPeriod, TimeSpan? keepWindow, string title) : base(store, memstore, webApiClient, query, logger, maxTimeOffline, refreshPeriod, keepWindow, a => a.SequenceId.Value, a => a.Timestamp, title)
    {
    }
}
