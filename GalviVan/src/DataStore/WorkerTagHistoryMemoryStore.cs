/*
 * Memory store of local worker tag history keyed by LocalId, windowed by time assigned and
 * filterable by employee id.
 */
namespace GalviVan.DataStore;

using GalviVan.Work;

public class WorkerTagHistoryMemoryStore : SeriousMemStore<WorkerTagLocalHistory, Guid>
{
    public WorkerTagHistoryMemoryStore(TimeSpan keepWindow) : base(a=> a.LocalId, a=> a.TimeAssigned, keepWindow, a=> a.EmployeeId) {}
}
