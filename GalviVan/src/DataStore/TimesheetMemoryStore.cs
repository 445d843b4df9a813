/*
 * Memory store of raw timesheet records keyed by timesheet id, windowed by timestamp and
 * filterable by employee id.
 */
namespace GalviVan.DataStore;

using Yummy.Work;

public class TimesheetMemoryStore : SeriousMemStore<RawTimesheetRecord, Guid>
{
    public TimesheetMemoryStore(TimeSpan keepWindow) : base(a => a.TimeSheetId, a =>a.Timestamp, keepWindow, a=> a.EmployeeId) { } 
}
