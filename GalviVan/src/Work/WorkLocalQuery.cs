/*
 * Serves as the local timesheet query and also turns each clock event into a raw timesheet record,
 * merging it into the datastore first and then into the memory store.
 */
using GalviVan.DataStore;
using Yummy.Types;
using Yummy.Work;

namespace GalviVan.Work
{
    public class WorkLocalQuery : SeriousLocalQuery<RawTimesheetRecord, Guid>, IAsyncMessageConsumer<TimesheetClockedEvent>
    {
        public WorkLocalQuery(ISeriousDatastore<RawTimesheetRecord> datastore, ISeriousMemoryStore<RawTimesheetRecord, Guid> memstore) : base(datastore, memstore)
        {

        }

        public async Task ConsumeAsync(IEnvelope<TimesheetClockedEvent> message)
        {
            var timesheetEvent = message.TBody;
            // DateTimeOffset.DateTime drops the offset, so the stored timestamp keeps the event's
            // clock time without it.
            var rawTimesheetRecord = new RawTimesheetRecord(
                null,
                timesheetEvent.Id,
                timesheetEvent.EmployeeId,
                timesheetEvent.Timestamp.DateTime,
                timesheetEvent.StationName,
                timesheetEvent.ActivityId,
                timesheetEvent.LunchTime,
                timesheetEvent.IsPiecemeal,
                timesheetEvent.LocationId
            );
            await datastore.MergeAsync([rawTimesheetRecord]);
            // Runs only after the datastore merge completes, so if that merge throws, the memory
            // store is left unchanged.
            memstore.Merge([rawTimesheetRecord]);
        }
    }
}
