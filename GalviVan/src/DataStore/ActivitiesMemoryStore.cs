using Yummy.Work;

namespace GalviVan.DataStore;

/// <summary>
/// Timesheet activities keyed by Id.
/// </summary>
public class ActivitiesMemoryStore : BasicMemStore<TimesheetActivityDto, int>
{
    public ActivitiesMemoryStore() : base(a => a.Id) { }
}
